/*
 * Result of a translation request, built only through Respond or Reject because the constructor is
 * private.
 */
namespace GarmeVan.ScreenReader.Events
{
    public sealed class TranslationResponse
    {
        private readonly string translation;

        private TranslationResponse(string translation)
        {
            this.translation = translation;
        }

        public string Translation => translation;

        public static TranslationResponse Respond(string translation)
        {
            return new TranslationResponse(translation);
        }

        /// <summary>
        /// A rejection is a response whose Translation is null.
        /// </summary>
        public static TranslationResponse Reject()
        {
            return new TranslationResponse(null);
        }
    }
}
