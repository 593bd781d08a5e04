using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using ZalnoVex.AnalysisApplication.ApplicationModulesInterface;
using ZalnoVex.AnalysisApplication.ImageSet;
using ZalnoVex.AnalysisApplication.Viewing;

namespace ZalnoVex.AnalysisApplication
{
    /// <summary>
    /// The main window: the viewer's panes, the image sets to drag onto them, the navigator that
    /// follows the focused pane, and the report.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields
        private readonly NavigationThumbnailViewmodel m_Navigator = new NavigationThumbnailViewmodel();
        private readonly ViewingViewModel m_Viewer;
        #endregion Fields

        #region Constructors
        /// <param name="viewer">The viewer, the window's DataContext.</param>
        /// <param name="thumbnails">The image sets that can be dragged onto a pane.</param>
        public MainWindow(ViewingViewModel viewer, IEnumerable<Thumbnail> thumbnails)
        {
            this.InitializeComponent();
            this.m_Viewer = viewer;
            this.DataContext = viewer;
            this.ThumbnailList.ItemsSource = thumbnails;

            this.NavigatorCanvas.DataContext = this.m_Navigator;
            this.NavigatorCanvas.Loaded += (sender, args) => this.m_Navigator.LoadedCommand.Execute(null);
            this.m_Navigator.Loaded += (sender, args) => this.FollowFocusedViewport();

            viewer.Viewports.CollectionChanged += this.ViewportsCollectionChanged;
            foreach (IViewportViewModel viewport in viewer.Viewports)
            {
                viewport.PropertyChanged += this.ViewportPropertyChanged;
            }
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Listens to the panes that come and stops listening to those that go.
        /// </summary>
        private void ViewportsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IViewportViewModel viewport in e.OldItems)
                {
                    if (viewport != null)
                        viewport.PropertyChanged -= this.ViewportPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (IViewportViewModel viewport in e.NewItems)
                {
                    if (viewport != null)
                        viewport.PropertyChanged += this.ViewportPropertyChanged;
                }
            }

            this.FollowFocusedViewport();
        }

        /// <summary>
        /// A change of the focused pane's image, transformation, brightness or contrast, or of
        /// which pane has the focus, is shown in the navigator.
        /// </summary>
        private void ViewportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!((ViewportViewModel)sender).IsViewportFocused && e.PropertyName != nameof(ViewportViewModel.IsViewportFocused))
                return;
            switch (e.PropertyName)
            {
                case null:
                case "":
                case nameof(ViewportViewModel.IsViewportFocused):
                case nameof(ViewportViewModel.Image):
                case nameof(ViewportViewModel.TransformationInfo):
                case nameof(ViewportViewModel.Brightness):
                case nameof(ViewportViewModel.Contrast):
                    this.FollowFocusedViewport();
                    break;
            }
        }

        /// <summary>
        /// Copies the focused pane's image, transformation, brightness and contrast into the
        /// navigator; with no focused pane the navigator is empty.
        /// </summary>
        private void FollowFocusedViewport()
        {
            ViewportViewModel focused = null;
            foreach (IViewportViewModel viewport in this.m_Viewer.Viewports)
            {
                if (viewport is ViewportViewModel viewportViewModel && viewportViewModel.IsViewportFocused)
                    focused = viewportViewModel;
            }

            this.m_Navigator.Image = focused?.Image;
            if (focused == null)
                return;
            this.m_Navigator.TransformationInfo = focused.TransformationInfo;
            this.m_Navigator.Brightness = focused.Brightness;
            this.m_Navigator.Contrast = focused.Contrast;
        }
        #endregion Methods
    }
}
