// Stand-in for Tin.Core's RelayCommand (Tin.Core.Commands): an ICommand over delegates, requeried
// by WPF's CommandManager.
using System;
using System.Windows.Input;

namespace Tin.Core.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public static RelayCommand Create<T>(Action<T> execute, Predicate<T> canExecute = null)
        {
            return new RelayCommand(
                p => execute(p is T t ? t : default),
                canExecute == null ? null : p => canExecute(p is T t ? t : default));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
