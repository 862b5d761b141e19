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
                IApplication result = this.application;
                return result;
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
                WatchdogProcessRelationship result = this.processRelationship;
                return result;
            }

            set
            {
                this.processRelationship = value;
            }
        }
    }
}
