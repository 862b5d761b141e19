/*
 * Declares void can-speak handlers, with and without a sender, answered through their request
 * args.
 */
namespace GarmeVan.ScreenReader.Speech
{
    public delegate void AsyncElementCanSpeakEventHandler( IAsyncElementCanSpeakEventRequestArgs args );

    public delegate void AsyncElementCanSpeakEventHandler<in TSender>( TSender sender, IAsyncElementCanSpeakEventRequestArgs args )
        where TSender : class;
}
