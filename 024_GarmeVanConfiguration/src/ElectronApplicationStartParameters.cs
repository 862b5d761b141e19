/*
 * Plain settings record naming a start script, its working directory and two inspection flags.
 */
namespace GarmeVan.Configuration
{
    public class ElectronApplicationStartParameters
    {
        public bool InspectBreakScript { get; set; }

        public bool InspectScript { get; set; }

        public string StartScript { get; set; }

        public string WorkingDirectory { get; set; }
    }
}
