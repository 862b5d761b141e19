/*
 * Pairs a URL filter with a Fullscreen flag, which defaults to false.
 */
namespace GarmeVan.Configuration
{
    public class BrowserFullscreenRule
    {
        public UrlFilter Filter { get; set; }

        public bool Fullscreen { get; set; }
    }
}
