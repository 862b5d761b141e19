/*
 * Declares void find-element handlers, plain and sender-typed; answers go through the request
 * args, not a return value.
 */
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Events
{
    public delegate void AsyncFindElementEventHandler( IAsyncFindElementEventRequestArgs args );

    public delegate void AsyncFindElementEventHandler<in TSender>( TSender sender, IAsyncFindElementEventRequestArgs args )
        where TSender : class;
}
