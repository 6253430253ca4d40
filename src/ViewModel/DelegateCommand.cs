/*
 * Adapts a pair of delegates to ICommand, so view models can expose methods as bindable commands.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PSADTPackageWizard.ViewModel
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _executeDelegate;             // Action or function reference for the command
        private readonly Func<object, bool> _canExecuteDelegate;      // Function reference that determines whether or not the command is executable

        public DelegateCommand(Action<object> executeDelegate)
            : this(executeDelegate, null)
        {
        }

        public DelegateCommand(Action<object> executeDelegate, Func<object, bool> canExecuteDelegate)
        {
            _executeDelegate = executeDelegate;
            _canExecuteDelegate = canExecuteDelegate;
        }

        public void Execute(object parameter)
        {
            _executeDelegate(parameter);
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always executable; otherwise the predicate gets
            // the same parameter Execute would.
            return _canExecuteDelegate == null || _canExecuteDelegate(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so WPF re-checks CanExecute on its
            // global requery rather than on an event this class raises.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
