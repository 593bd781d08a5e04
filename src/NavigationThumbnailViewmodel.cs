/*
 * Exposes bindable state for a navigation thumbnail: its image, brightness, contrast,
 * transformation info and viewport canvas. Two commands let a view push data in.
 * ReceiveViewportCanvasCommand stores the canvas it is given as its parameter, and LoadedCommand
 * forwards to the Loaded event. Each setter raises a change notification, and only
 * TransformationInfo skips the notification when the new value compares equal to the current one.
 */
using System;
using ZalnoVex.AnalysisApplication.MVVM;
using System.Windows.Media;
using ZalnoVex.AnalysisApplication.DefineEditDrawing;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    public class NavigationThumbnailViewmodel : ObservableObject
    {
        #region Fields
        private float m_BrightnessInfo;
        private float m_ContrastInfo;
        /// <summary>
        /// Starts as a fresh instance, so TransformationInfo is never null until a caller sets it
        /// to null.
        /// </summary>
        private TransformationChangedEventArgs m_TransformationInfo = new TransformationChangedEventArgs();
        private ImageSource m_Image;
        private IViewportCanvasBase m_ViewportCanvas;
        #endregion
        #region Constructors
        /// <summary>
        /// Brightness and Contrast both start at 50, and the commands are created once here.
        /// </summary>
        public NavigationThumbnailViewmodel()
        {
            Contrast = 50;
            Brightness = 50;
            ReceiveViewportCanvasCommand = new RelayCommand<IViewportCanvasBase>(ReceiveViewportCanvasExecute);
            LoadedCommand = new RelayCommand(LoadedCommandExecute);
        }
        #endregion Constructors
        #region Commands
        public RelayCommand<IViewportCanvasBase> ReceiveViewportCanvasCommand
        {
            get;
            private set;
        }
        public RelayCommand LoadedCommand
        {
            get;
            private set;
        }

        #endregion Commands
        #region Events
        /// <summary>
        /// Raised with null event data, so handlers must not read the EventArgs.
        /// </summary>
        public event EventHandler Loaded;
        #endregion Events
        #region Properties
        public float Brightness
        {
            get
            {
                return m_BrightnessInfo;
            }
            set
            {
                m_BrightnessInfo = value;
                RaisePropertyChanged("Brightness");
            }
        }
        public float Contrast
        {
            get
            {
                return m_ContrastInfo;
            }
            set
            {
                m_ContrastInfo = value;
                RaisePropertyChanged("Contrast");
            }
        }
        public ImageSource Image
        {
            get
            {
                return m_Image;
            }
            set
            {
                m_Image = value;
                RaisePropertyChanged("Image");
            }
        }
        public TransformationChangedEventArgs TransformationInfo
        {
            get
            {
                return m_TransformationInfo;
            }
            set
            {
                // Uses the != operator of TransformationChangedEventArgs, which is reference
                // comparison unless that type overloads it.
                if (value != m_TransformationInfo)
                {
                    m_TransformationInfo = value;
                    RaisePropertyChanged("TransformationInfo");
                }
            }
        }
        public IViewportCanvasBase ViewportCanvas
        {
            get
            {
                return m_ViewportCanvas;
            }
            set
            {
                m_ViewportCanvas = value;
                RaisePropertyChanged("ViewportCanvas");
            }
        }
        #endregion Properties
        #region Methods
        private void ReceiveViewportCanvasExecute(IViewportCanvasBase obj)
        {
            this.ViewportCanvas = obj;
        }
        private void LoadedCommandExecute()
        {
            // Does nothing when no handler is attached.
            Loaded?.Invoke(this, null);
        }
        #endregion Methods
    }
}
