using System;
using System.Windows.Input;

namespace TalraTec
{
    /// <summary>
    /// An always-enabled command that runs an action.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action _execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public Command(Action execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// An always-enabled command that runs an action with the command parameter.
    /// </summary>
    public class Command<T> : ICommand
    {
        private readonly Action<T> _execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public Command(Action<T> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
