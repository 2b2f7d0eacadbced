/*
 * Wraps two delegates as a WPF ICommand: Execute calls the first and CanExecute asks the second,
 * each with the command parameter.
 */
using System;
using System.Windows.Input;

namespace VisualSafeMove2Common.GUI
{
    /// <summary>
    /// A command that runs a delegate, when a second delegate allows it.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged = (o, a) => { };

        public Command(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // canExecute must not be null: it is called here without a check, and there is no
            // default answer.
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
