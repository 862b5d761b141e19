/*
 * Starts a named STA thread running a WPF dispatcher loop and returns that thread's dispatcher
 * once the thread has captured it.
 */
using System.Threading;
using System.Windows.Threading;

internal static class DispatcherFactory
{
    public static Dispatcher CreateDispatcher(string name, bool isBackground = true)
    {
        Dispatcher dispatcher = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            ready.Set();
            Dispatcher.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = isBackground;
        thread.Name = name;
        thread.Start();
        // Blocks until the new thread has assigned dispatcher; without this wait the method could
        // return null.
        ready.Wait();
        return dispatcher;
    }
}
