/*
 * Wraps a parameterless Action as a WPF ICommand. It always reports that it can execute, ignores
 * the command parameter, and runs the stored action on Execute.
 */
using System;
using System.Windows.Input;
namespace USBRecoveryCreator.View
{
    public class DelegateCommand : ICommand
    {
        private Action m_Action;

        public DelegateCommand(Action action)
        {
            this.m_Action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            m_Action();
        }
    }
}
