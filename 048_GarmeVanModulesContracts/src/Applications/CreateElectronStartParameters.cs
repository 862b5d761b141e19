/*
 * Extends the Electron start parameters with a name, an auto-start flag and an allow-new-instance
 * flag, so the type also satisfies ICreateProcessStartParameters. The properties are plain stores
 * with no validation.
 */
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Applications
{
    public class CreateElectronStartParameters : ElectronApplicationStartParameters, ICreateProcessStartParameters
    {
        private string name;
        private bool autoStart;
        /// <summary>
        /// Starts as true, unlike AutoStart, which starts as false, so a caller must set it
        /// explicitly to turn it off.
        /// </summary>
        private bool allowNewInstance = true;

        public string Name
        {
            get
            {
                return this.name;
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
                return this.autoStart;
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
                return this.allowNewInstance;
            }

            set
            {
                this.allowNewInstance = value;
            }
        }
    }
}
