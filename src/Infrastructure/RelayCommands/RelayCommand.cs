/*
 * Two ICommand implementations that wrap delegates for WPF command binding. One passes the
 * parameter through as object. The generic one casts the parameter to T. Both decide CanExecute
 * from a parameterless predicate, and a missing predicate means the command can always run.
 * CanExecuteChanged forwards subscriptions to CommandManager.RequerySuggested only when a
 * predicate exists.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Publisher.Infrastructure.Observers;

namespace Publisher.Infrastructure.RelayCommands
{
    public class RelayCommand : ICommand
    {
        private readonly Func<bool> _canExecute;
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// With a predicate, WPF re-queries CanExecute whenever CommandManager raises
        /// RequerySuggested. Without one the answer never changes, so subscriptions are ignored.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The command parameter plays no part in the decision; only the predicate is
            // consulted.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (_execute != null)
            {
                _execute(parameter);
            }
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Func<bool> _canExecute;
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (_execute != null)
            {
                // The parameter is cast directly to T. For example, a RelayCommand<int> that
                // receives the string "5" throws InvalidCastException, and one that receives null
                // throws NullReferenceException.
                _execute((T)parameter);
            }
        }
    }
}
