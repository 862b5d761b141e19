/*
 * Declares an RPC request that carries a UI element and lets the receiver answer that it is
 * responsible or not responsible.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Events;
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Addons
{
    [RPC()]
    public interface IAddonResponsibilityRequest : IAsyncEventRequestArgs
    {
        [RPC()]
        UIAutomationElement Element { get; }
        [RPC()]
        void IsResponsible();
        [RPC()]
        void IsNotResponsible();

    }
}
