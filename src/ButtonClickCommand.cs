/*
 * Adapts a parameterless Action to ICommand for button bindings: CanExecute always returns true,
 * Execute ignores its parameter, and CanExecuteChanged is never raised.
 */
using System;
using System.Windows.Input;

namespace Fenbevel
{
    public class ButtonClickCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        private Action _execute;

        public ButtonClickCommand(Action execute)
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
}
