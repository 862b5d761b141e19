using JsonRPC;

namespace GarmeVan.Modules.Contracts.ToastMessages
{
    /// <summary>
    /// Declares a JSON-RPC factory whose only call creates a toast message.
    /// </summary>
    [RPC("garmeVan.toastMessages")]
    public interface IToastMessages
    {
        [RPC]
        IToastMessage Create();
    }
}
