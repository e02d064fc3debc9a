/*
 * Two ICommand types for bindings: RelayCommand<T> hands the cast parameter to an action and
 * NoParamCommand drops it, both always executable and re-queried through
 * CommandManager.RequerySuggested; SimpleCommand takes both its test and its action from
 * delegates.
 */
using System;
using System.Windows.Input;

namespace GarreNex
{
    /// <summary>
    /// A command that passes its parameter, typed, to the action.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException here; null with a value-type
            // T throws as well.
            _execute((T)parameter);
        }
    }

    /// <summary>
    /// A command that ignores its parameter.
    /// </summary>
    public class NoParamCommand : RelayCommand<object>
    {
        /// <summary>
        /// Wraps the parameterless action in one that ignores the parameter.
        /// </summary>
        public NoParamCommand(Action execute) : base(parameter => execute())
        {
        }
    }
}

namespace PasswordDialogDemo
{
    /// <summary>
    /// A command built from two delegates set by the caller.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate set the command is always executable.
            return CanExecuteDelegate == null || CanExecuteDelegate(parameter);
        }

        public void Execute(object parameter)
        {
            // With no action set, executing does nothing.
            ExecuteDelegate?.Invoke(parameter);
        }
    }
}
