/*
 * Bundles an application with its watchdog process relationship so the two travel as one value.
 * Both properties are plain stores with no validation; an unset Application stays null and an
 * unset ProcessRelationship keeps its type's default.
 */
using GarmeVan.Watchdog;

namespace GarmeVan.Modules.Contracts.Applications
{
    public class ApplicationAndRelationship
    {
        private IApplication application;
        private WatchdogProcessRelationship processRelationship;

        public IApplication Application
        {
            get
            {
                return this.application;
            }

            set
            {
                this.application = value;
            }
        }

        public WatchdogProcessRelationship ProcessRelationship
        {
            get
            {
                return this.processRelationship;
            }

            set
            {
                this.processRelationship = value;
            }
        }
    }
}
