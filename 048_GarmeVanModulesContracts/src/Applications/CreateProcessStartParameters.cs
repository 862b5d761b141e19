using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Applications
{
    public class CreateProcessStartParameters : ExecutableApplicationStartParameters, ICreateProcessStartParameters
    {
        private string name;
        private bool autoStart;
        private bool allowNewInstance = true;

        public string Name
        {
            get
            {
                string result = this.name;
                return result;
            }

            set
            {
                this.name = value;
            }
        }

        public bool AutoStart
        {
            get
            {
                bool result = this.autoStart;
                return result;
            }

            set
            {
                this.autoStart = value;
            }
        }

        public bool AllowNewInstance
        {
            get
            {
                bool result = this.allowNewInstance;
                return result;
            }

            set
            {
                this.allowNewInstance = value;
            }
        }
    }
}
