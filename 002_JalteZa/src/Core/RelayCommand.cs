/*
 * Adapts two delegates to WPF's ICommand: Execute runs the action, and CanExecute asks the
 * optional predicate, treating its absence as always allowed.
 */
using System.Windows.Input;

namespace JalteZa.Core
{
    /// <summary>
    /// A command that runs an action, when the optional check allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool>? _canExecute;

        public event EventHandler? CanExecuteChanged
        {
            // Hooking RequerySuggested lets WPF ask CanExecute again whenever its command manager
            // re-evaluates, with no manual raising.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<object> execute, Func<object, bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute(parameter!);

        public void Execute(object? parameter) => _execute(parameter!);
    }
}
