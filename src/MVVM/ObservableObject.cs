using System.ComponentModel;

namespace ZalnoVex.AnalysisApplication.MVVM
{
    /// <summary>
    /// Base class of the view models: raises <see cref="PropertyChanged"/> for a property name.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

        #region Methods
        /// <summary>
        /// Raises <see cref="PropertyChanged"/>; null or an empty name means that all properties
        /// may have changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Methods
    }
}
