using System;
using System.Windows.Input;

namespace ZalnoVex.AnalysisApplication.MVVM
{
    /// <summary>
    /// A command that runs an action with a parameter of type <typeparamref name="T"/>; the
    /// command parameter is cast to it.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        #region Fields
        private readonly Action<T> m_Execute;
        private readonly Func<T, bool> m_CanExecute;
        #endregion Fields

        #region Constructors
        /// <param name="execute">The action the command runs.</param>
        /// <param name="canExecute">Whether the command can run for a parameter; null means always.</param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.m_Execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.m_CanExecute = canExecute;
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Raised through <see cref="CommandManager.RequerySuggested"/>.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion Events

        #region Methods
        public bool CanExecute(object parameter)
        {
            return this.m_CanExecute == null || this.m_CanExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            this.m_Execute(Cast(parameter));
        }

        /// <summary>
        /// A missing parameter gives the default of <typeparamref name="T"/>.
        /// </summary>
        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
        #endregion Methods
    }
}
