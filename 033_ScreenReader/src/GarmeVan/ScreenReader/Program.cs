using System;
using System.Windows.Forms;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common.Module;
using GarmeVan.Watchdog;

namespace GarmeVan.ScreenReader;

/// <summary>
/// The screen-reader process, started by the runtime's ScreenReaderBridge: serves the <see cref="ScreenReader"/>
/// as "screenReader" on its pipe, with its own UI thread (<see cref="CustomSynchronizationContext"/>), until
/// <see cref="ScreenReader.Shutdown"/> posts Application.Exit, which ends both message loops.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        using var context = new CustomSynchronizationContext();
        using var screenReader = new ScreenReader(context.SynchronizationContext, "./Assets/ScreenReader");
        using var server = NetPipeServer.MessageServer(MessageServerNames.ScreenReader);
        server.Handler.RegisterInstance(screenReader);
        Ponger.Current.AddMessageServerAsPingable(server);
        server.Start();
        Ponger.Current.Start(MessageServerNames.ScreenReader);

        Application.Run();
    }
}
