using System;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module
{
    public class Throttler : IDisposable
    {
        private readonly TimeSpan throttleTime;

        private readonly object throttleLock = new object();

        private bool isThrottled;

        private Action nextAction;

        public Throttler(TimeSpan throttleTime)
        {
            this.throttleTime = throttleTime;
        }

        public Task InvokeAsync(Action action)
        {
            var tcs = new TaskCompletionSource<object>();

            lock(throttleLock)
            {
                if (isThrottled)
                {
                    nextAction = () =>
                    {
                        try
                        {
                            action();
                            tcs.SetResult(null);
                        }
                        catch (Exception ex)
                        {
                            tcs.SetException(ex);
                        }
                    };
                    return tcs.Task;
                }

                isThrottled = throttleTime.TotalMilliseconds != 0;
            }
            if (throttleTime.TotalMilliseconds > 0)
            {
                Task.Delay(throttleTime).ContinueWith(t =>
                    {
                        lock(throttleLock)
                        {
                            isThrottled = false;
                            if (nextAction != null)
                            {
                                nextAction();
                                nextAction = null;
                            }
                        }
                    }
                );
            }
            try
            {
                action();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
            return tcs.Task;
        }

        public void Invoke(Action action)
        {
            lock (throttleLock)
            {
                if (isThrottled)
                {
                    nextAction = action;
                    return;
                }

                isThrottled = throttleTime.TotalMilliseconds != 0;
            }
            if (throttleTime.TotalMilliseconds > 0)
            {
                Task.Delay(throttleTime).ContinueWith(t =>
                   {
                       lock (throttleLock)
                       {
                           isThrottled = false;
                           if (nextAction != null)
                           {
                               nextAction();
                               nextAction = null;
                           }
                       }
                   }
                );
            }

            action();
        }

        public void Dispose()
        {
            lock (throttleLock)
            {
                nextAction = null;
            }
        }
    }
}
