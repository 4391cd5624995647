// ICommand that runs a delegate; always executable.
using System;
using System.Windows.Input;

namespace BrineLia
{
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;

        public BaseCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public BaseCommand(Action execute) : this(parameter => execute())
        {
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
