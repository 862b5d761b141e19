/*
 * Declares void element-speak handlers, with and without a contravariant sender, answered through
 * the args.
 */
namespace GarmeVan.ScreenReader.Speech
{
    public delegate void AsyncElementSpeakEventHandler( IAsyncElementSpeakEventRequestArgs args );

    public delegate void AsyncElementSpeakEventHandler<in TSender>( TSender sender, IAsyncElementSpeakEventRequestArgs args )
        where TSender : class;
}
