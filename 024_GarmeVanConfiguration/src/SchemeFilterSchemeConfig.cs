/*
 * One scheme entry; Log and ShowBlockDialog are nullable, so either can be left unset.
 */
namespace GarmeVan.Configuration
{
    public class SchemeFilterSchemeConfig
    {

        public bool Block { get; set; }

        public bool? Log { get; set; }

        public string Scheme { get; set; }

        public bool? ShowBlockDialog { get; set; }
    }
}
