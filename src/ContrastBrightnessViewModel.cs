/*
 * Holds the brightness and contrast values for a popup window and raises a change notification
 * each time either is set. Neither value is clamped or converted here. A single command resets
 * both values to 50.
 */
using ZalnoVex.AnalysisApplication.Localization;
using ZalnoVex.AnalysisApplication.MVVM;
using ZalnoVex.AnalysisApplication.Common;

namespace ZalnoVex.AnalysisApplication.Viewing
{
    public class ContrastBrightnessViewModel : PopupWindowViewModel
    {
        #region Commands
        /// <summary>
        /// Bound to SetDefaultValuesExecute in the constructor and never replaced, since the
        /// property has only a getter.
        /// </summary>
        public MVVM.RelayCommand SetDefaultValuesCommand
        {
            get;
        }
        #endregion Commands

        #region Constructors
        public ContrastBrightnessViewModel():base(NlsId.ContrastBrightness, true)
        {
            SetDefaultValuesCommand = new MVVM.RelayCommand(SetDefaultValuesExecute);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Any float is stored, and a notification is raised even when the value has not changed.
        /// </summary>
        private float m_Brightness;
        public float Brightness
        {
            get
            {
                return m_Brightness;
            }

            set
            {
                m_Brightness = value;
                RaisePropertyChanged("Brightness");
            }
        }

        private float m_Contrast;
        public float Contrast
        {
            get
            {
                return m_Contrast;
            }

            set
            {
                m_Contrast = value;
                RaisePropertyChanged("Contrast");
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Setting both values through their properties, rather than the fields, makes any bound
        /// view see the reset.
        /// </summary>
        private void SetDefaultValuesExecute()
        {
            Brightness = 50f;
            Contrast = 50f;
        }
        #endregion Methods
    }
}
