/*
 * Lifetime-aware watcher resource, returned by IWindows.CreateWatcher for a set of window filters.
 * It is started and stopped explicitly, and it signals either through the Triggered event or the
 * awaitable WhenTriggered task, both of which yield an IWindow.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Resources;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.windows.watcher")]
public interface IWindowWatcher : IResource, IRPCLifeTimeAwareInstance
{
    [RPC]
    IWindow[] Windows { get; }


    [RPC]
    void Start();


    [RPC]
    void Stop();


    [RPC]
    event WindowWatcherEventHandler Triggered;


    [RPC]
    Task<IWindow> WhenTriggered();
}
