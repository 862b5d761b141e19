/*
 * Parameterless callback signalling that every watched process has exited.
 */
using NativeWin32;
using GarmeVan.Watchdog;

namespace GarmeVan.Watchdog.ProcessWatcher
{
    internal delegate void AllProcessesExitedEventHandler();
}
