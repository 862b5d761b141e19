using System;
using System.Windows.Forms;
using GarmeVan.Common.Module;
using GarmeVan.Watchdog;
using JsonRPC.Windows.NetPipes;

namespace GarmeVan.Magnifier
{
    /// <summary>
    /// The magnifier process, started by the runtime's MagnificationSystem through its watchdog: serves one
    /// <see cref="MagnificationSystem"/> on <see cref="MessageServerNames.Magnifier"/> until the watchdog stops it.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            using (var magnification = new MagnificationSystem())
            using (var server = NetPipeServer.MessageServer(MessageServerNames.Magnifier))
            {
                server.Handler.RegisterInstance(magnification);
                Ponger.Current.AddMessageServerAsPingable(server);
                server.Start();
                Ponger.Current.Start();
                Application.Run();
            }
        }
    }
}
