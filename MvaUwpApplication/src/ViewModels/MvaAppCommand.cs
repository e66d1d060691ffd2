/*
 * Wraps a parameterless action as an ICommand whose availability comes from an optional predicate
 * and whose execution runs the action on the thread pool.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvaUwpApplication.ViewModels
{
    public class MvaAppCommand : ICommand
    {
        private readonly Action _commandAction;
        private readonly Predicate<object> _predicate;

        public MvaAppCommand(Action commandAction, Predicate<object> predicate = null)
        {
            _commandAction = commandAction;
            _predicate = predicate;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Without a predicate the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => _predicate == null || _predicate(parameter);
        
        /// <summary>
        /// Execute returns before the action finishes, and the command parameter is not passed to
        /// the action.
        /// </summary>
        public void Execute(object parameter) => Task.Run(_commandAction);
    }
}
