using System;
using System.Threading;
using System.Windows.Forms;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common.Module;

namespace GarmeVan.ScreenReader;

/// <summary>
/// The screen-reader process, started by the runtime's ScreenReaderBridge: serves the <see cref="ScreenReader"/>
/// as "screenReader" on its pipe until <see cref="ScreenReader.Shutdown"/> ends the message loop.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

        using var screenReader = new ScreenReader(SynchronizationContext.Current, "./Assets/ScreenReader");
        using var server = NetPipeServer.MessageServer(MessageServerNames.ScreenReader);
        server.Handler.RegisterInstance(screenReader);
        server.Start();

        Application.Run();
    }
}
