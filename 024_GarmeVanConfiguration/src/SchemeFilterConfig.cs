/*
 * Scheme filter settings: a default behavior, an on/off switch, per-scheme entries and a
 * block-dialog flag.
 */
namespace GarmeVan.Configuration
{
    public class SchemeFilterConfig
    {
        public FilterBehavior DefaultBehavior { get; set; }

        public bool Enabled { get; set; }

        public SchemeFilterSchemeConfig[] Schemes { get; set; }

        public bool ShowBlockDialog { get; set; }
    }
}
