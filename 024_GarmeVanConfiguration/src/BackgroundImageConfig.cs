/*
 * Holds background image settings: an on/off flag, a fit mode and a path string. Enabled starts
 * false and Fit starts at the enum's zero value, so an instance left unset is disabled. Path is
 * null until assigned.
 */
namespace GarmeVan.Configuration
{
    public class BackgroundImageConfig
    {
        private bool enabled;
        private BackgroundImageFitMode fit;
        private string path;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        public BackgroundImageFitMode Fit
        {
            get
            {
                return fit;
            }
            set
            {
                fit = value;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
    }
}
