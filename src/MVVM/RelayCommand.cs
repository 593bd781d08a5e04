using System;
using System.Windows.Input;

namespace ZalnoVex.AnalysisApplication.MVVM
{
    /// <summary>
    /// A command that runs an action; whether it can run is asked again whenever WPF suggests a
    /// requery, so the controls bound to it enable and disable themselves.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields
        private readonly Action m_Execute;
        private readonly Func<bool> m_CanExecute;
        #endregion Fields

        #region Constructors
        /// <param name="execute">The action the command runs.</param>
        /// <param name="canExecute">Whether the command can run; null means always.</param>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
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
            return this.m_CanExecute == null || this.m_CanExecute();
        }

        public void Execute(object parameter)
        {
            this.m_Execute();
        }
        #endregion Methods
    }
}
