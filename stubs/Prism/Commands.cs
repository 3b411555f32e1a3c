// Stand-in for Prism's Prism.Commands (DelegateCommand, DelegateCommand<T>, CompositeCommand): called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, _ => true) { }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Unlike Prism's DelegateCommand, whose event fires through RaiseCanExecuteChanged, this
        /// stub hooks CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

        public bool CanExecute(object parameter) => _canExecute(parameter is T t ? t : default);

        public void Execute(object parameter) => _execute(parameter is T t ? t : default);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : this(execute, () => true) { }

        public DelegateCommand(Action execute, Func<bool> canExecute) : base(_ => execute(), _ => canExecute()) { }
    }

    /// <summary>Runs every registered command that can run.</summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public void RegisterCommand(ICommand command)
        {
            _commands.Add(command);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter) => _commands.Count > 0 && _commands.All(c => c.CanExecute(parameter));

        public void Execute(object parameter)
        {
            foreach (var command in _commands.ToList())
            {
                if (command.CanExecute(parameter)) command.Execute(parameter);
            }
        }
    }
}
