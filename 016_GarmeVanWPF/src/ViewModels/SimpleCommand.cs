/*
 * Implements ICommand over delegates. Execution is stored as a Task-returning function, with plain
 * actions wrapped to return a completed task, and an optional predicate decides CanExecute.
 * CanExecuteChanged is raised only when FireChanged is called.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace GarmeVan.WPF.ViewModels
{
    public class SimpleCommand : ICommand
    {
        private readonly Func<object, bool> canExecute;
        private readonly Func<object, Task> execute;

        public SimpleCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = o =>
            {
                execute(o);
                return Task.CompletedTask;
            };

            this.canExecute = canExecute;
        }

        public SimpleCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A null predicate means the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute is null || canExecute(parameter);
        /// <summary>
        /// The returned Task is not awaited; Execute returns as soon as the delegate hands back its
        /// task.
        /// </summary>
        public void Execute(object parameter) => execute?.Invoke(parameter);

        public void FireChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
