using System.Threading.Tasks;

namespace Dralevio.Framework.Threading
{
#region INCLUDED NAMESPACES
    using System;
    using System.Threading;
#endregion

    /// <summary>
    /// An executor to run a given action as a <see cref="Task"/>.
    /// </summary>
    public interface IExecutor : IDisposable
    {
        /// <summary>
        /// Executes a given action with token and provides a way to invoke the action with a scheduler.
        /// </summary>
        Task ExecuteAsync(CancellationToken token, TaskScheduler scheduler, Func<Task> action, Action<Exception> propagateErrorCallback);
    }
}
