/*
 * Adds a UseDefault call to the base async request args.
 */
using JsonRPC;

namespace GarmeVan.ScreenReader.Events
{
    [RPC()]
    public interface IAsyncEventRequestWithUseDefaultArgs : IAsyncEventRequestArgs
    {
        [RPC()]
        void UseDefault();
    }
}
