using System.Windows.Controls;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    /// <summary>
    /// The view of a <see cref="ViewportViewModel"/>, its DataContext.
    /// </summary>
    public partial class ViewportView : UserControl
    {
        public ViewportView()
        {
            this.InitializeComponent();
        }
    }
}
