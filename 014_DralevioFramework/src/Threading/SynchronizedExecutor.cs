using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Framework.Threading
{
    /// <summary>
    /// An executor that runs one action at a time, awaiting each in turn; a fault goes to the callback.
    /// </summary>
    public class SynchronizedExecutor : IExecutor
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public void Dispose()
        {
        }

        public async Task ExecuteAsync(CancellationToken token, TaskScheduler scheduler, Func<Task> action, Action<Exception> propagateErrorCallback)
        {
            await semaphore.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await Task.Factory.StartNew(action, token, TaskCreationOptions.None, scheduler ?? TaskScheduler.Default).Unwrap().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                propagateErrorCallback?.Invoke(ex);
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
