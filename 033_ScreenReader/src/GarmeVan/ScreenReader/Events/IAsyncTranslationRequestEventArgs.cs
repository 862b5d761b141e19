/*
 * Declares translation request args holding a string id, answered by Respond with text or by
 * Reject.
 */
using JsonRPC;

namespace GarmeVan.ScreenReader.Events
{
    [RPC()]
    public interface IAsyncTranslationRequestEventArgs : IAsyncEventRequestArgs
    {
        [RPC( UseCache = true )]
        string StringId { get; }

        [RPC()]
        void Respond( string translation );

        [RPC()]
        void Reject();
    }
}
