using GarmeVan.Modules.Contracts.Windows;

namespace GarmeVan.Modules.Applications;

public partial class Application
{
    /// <summary>
    /// Gets the main window of the running application: the main window of its process, else its first top-level window.
    /// </summary>
    public IWindow? MainWindow
    {
        get
        {
            lock (syncLock)
            {
                if (!IsRunning)
                {
                    return null;
                }
            }

            return GetWindowByProcessId((int)ProcessId) ?? (Windows.Length > 0 ? Windows[0] : null);
        }
    }
}
