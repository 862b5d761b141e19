/*
 * Declares an input-received handler generic over a struct type shared by sender and payload.
 */
using Vanara.PInvoke;

namespace GarmeVan.ScreenReader.LowLevelHooks
{
    public delegate void LowLevelHookHandlerInputReceivedEventHandler<TDataStruct>( LowLevelHookHandler<TDataStruct> sender, LowLevelHookWatcherPayload<TDataStruct> args )
        where TDataStruct : struct;
}
