using System.Linq;
using GarmeVan.Modules.Devices;

#nullable enable

namespace GarmeVan.Modules.Accessibility
{
    public partial class MagnificationSystem
    {
        /// <summary>Finds the mouse among the registered devices and follows its moves (mirror of DisconnectMouseReceiver).</summary>
        private void ConnectMouseReceiver()
        {
            lock (syncObj)
            {
                if (mouse != null) return;

                mouse = devices.All.OfType<Mouse>().FirstOrDefault();
                if (mouse != null)
                {
                    mouse.DataGenerated += Mouse_DataGenerated;
                }
            }
        }
    }
}
