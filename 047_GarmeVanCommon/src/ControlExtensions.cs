/*
 * Lets code on any thread run delegates on a control's UI thread, either awaitably through
 * BeginInvoke wrapped in a Task, or synchronously with a direct call when already on that thread.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarmeVan.Common
{
    public static class ControlExtensions
    {
        public static Task InvokeAsync(this Control that, System.Action action)
        {
            var task = that.BeginInvoke(action);
            // FromAsync finishes the task when EndInvoke returns, and EndInvoke rethrows any
            // exception the delegate raised on the UI thread, faulting the task.
            return Task.Factory.FromAsync<object>(task, that.EndInvoke);
        }
        public static Task<T> InvokeAsync<T>(this Control that, System.Func<T> func)
        {
            var task = that.BeginInvoke(func);
            return Task.Factory.FromAsync(task, a => (T)that.EndInvoke(a));
        }
        public static void Invoke(this Control that, System.Action action)
        {
            if (that.InvokeRequired)
            {
                // The cast binds the call to Control.Invoke(Delegate) rather than this extension,
                // so it does not recurse.
                that.Invoke((System.Delegate)action);
            }
            else
            {
                action();
            }
        }
        public static T Invoke<T>(this Control that, System.Func<T> func)
        {
            if (that.InvokeRequired)
            {
                return (T)that.Invoke((System.Delegate)func);
            }
            else
            {
                return func();
            }
        }
    }
}
