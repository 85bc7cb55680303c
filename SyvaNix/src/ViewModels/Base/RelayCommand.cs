/*
 * Wraps an action and an optional predicate as a WPF ICommand; bound controls only re-query
 * CanExecute when the owner calls RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace SyvaNix.ViewModels.Base
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Predicate<object?> _canExecute;

        public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            // Without a predicate the command can always execute.
            _canExecute = canExecute ?? (_ => true);
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
            => _canExecute(parameter);

        public void Execute(object? parameter)
            => _execute(parameter);

        public void RaiseCanExecuteChanged()
            => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
