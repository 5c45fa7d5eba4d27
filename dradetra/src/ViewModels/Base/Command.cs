using System;
using System.Windows.Input;

namespace BindingCommand
{
    public class Command : ICommand
    {
        private readonly Action _execute;

        public Command(Action execute) { _execute = execute; }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute();
    }
}

namespace BindingCommand.Generic
{
    public class Command<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public Command(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));
        public void Execute(object parameter) => _execute(Cast(parameter));

        private static T Cast(object parameter)
        {
            if (parameter == null) return default(T);
            if (parameter is T value) return value;
            return (T)Convert.ChangeType(parameter, typeof(T));
        }
    }
}
