using ZalnoVex.AnalysisApplication.MVVM;

namespace ZalnoVex.AnalysisApplication.Settings
{
    /// <summary>
    /// The user's viewing preferences; changes are notified so that open viewports follow them.
    /// </summary>
    public class UserSettings : ObservableObject
    {
        #region Fields
        private bool m_UseSmoothZoomMethod;
        private int m_ZoomInGesture;
        #endregion Fields

        #region Properties
        /// <summary>
        /// True draws zoomed images with smooth scaling, false with nearest-neighbour pixels.
        /// </summary>
        public bool UseSmoothZoomMethod
        {
            get
            {
                return this.m_UseSmoothZoomMethod;
            }
            set
            {
                this.m_UseSmoothZoomMethod = value;
                this.RaisePropertyChanged(nameof(UseSmoothZoomMethod));
            }
        }

        /// <summary>
        /// 0: turning the wheel away from you zooms in; any other value reverses it.
        /// </summary>
        public int ZoomInGesture
        {
            get
            {
                return this.m_ZoomInGesture;
            }
            set
            {
                this.m_ZoomInGesture = value;
                this.RaisePropertyChanged(nameof(ZoomInGesture));
            }
        }
        #endregion Properties
    }
}
