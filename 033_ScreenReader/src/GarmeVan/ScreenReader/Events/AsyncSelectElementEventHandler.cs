/*
 * Declares void select-element handlers, with and without a sender, answered through the args
 * object.
 */
namespace GarmeVan.ScreenReader.Events
{
    public delegate void AsyncSelectElementEventHandler( IAsyncSelectElementEventRequestArgs args );

    public delegate void AsyncSelectElementEventHandler<in TSender>( TSender sender, IAsyncSelectElementEventRequestArgs args )
        where TSender : class;
}
