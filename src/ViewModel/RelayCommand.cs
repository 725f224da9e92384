using System;
using System.Windows.Input;

namespace USBRecoveryCreator.ViewModel
{
    /// <summary>
    /// ICommand over an action and an optional can-execute check.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action execute;

        private readonly Func<bool> canExecute;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the command.
        /// </summary>
        /// <param name="execute">action run by the command</param>
        /// <param name="canExecute">whether the command can run; null means always</param>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Raised when WPF re-queries whether commands can run.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Whether the command can run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        public void Execute(object parameter)
        {
            execute();
        }

        #endregion
    }
}
