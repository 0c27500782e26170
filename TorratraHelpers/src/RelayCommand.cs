using System;
using System.Windows.Input;

namespace Torratra.Helpers
{
    /// <summary>
    /// A command that runs a delegate. Whether it can run is asked again whenever WPF requeries
    /// commands (<see cref="CommandManager.InvalidateRequerySuggested"/>).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        /// <summary>
        /// A command that can always run.
        /// </summary>
        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// A command that can run when <paramref name="canExecute"/> (if given) says so.
        /// </summary>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
