using ZalnoVex.AnalysisApplication.Localization;

namespace ZalnoVex.AnalysisApplication.MVVM
{
    /// <summary>
    /// Base of the view models shown in a popup window made by
    /// <see cref="Common.WindowManager.MakePopupWindow"/>.
    /// </summary>
    public class PopupWindowViewModel : ObservableObject
    {
        #region Constructors
        /// <param name="titleId">The text of the window's title.</param>
        /// <param name="sizeToContent">Whether the window takes the size of its content.</param>
        public PopupWindowViewModel(NlsId titleId, bool sizeToContent)
        {
            this.Title = new LocalizedString(titleId);
            this.SizeToContent = sizeToContent;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The popup window's title.
        /// </summary>
        public LocalizedString Title { get; private set; }

        /// <summary>
        /// Whether the popup window takes the size of its content.
        /// </summary>
        public bool SizeToContent { get; private set; }
        #endregion Properties
    }
}
