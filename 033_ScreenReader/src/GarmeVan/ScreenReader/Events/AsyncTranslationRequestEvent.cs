/*
 * Declares translation-request handlers, plain and with a contravariant sender, that answer
 * through the args.
 */
namespace GarmeVan.ScreenReader.Events
{
    public delegate void AsyncTranslationRequestEvent( IAsyncTranslationRequestEventArgs args );

    public delegate void AsyncTranslationRequestEvent<in TSender>( TSender sender, IAsyncTranslationRequestEventArgs args )
        where TSender : class;
}
