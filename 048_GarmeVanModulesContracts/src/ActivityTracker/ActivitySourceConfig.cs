using System.Collections.Generic;

namespace GarmeVan.Modules.Contracts.ActivityTracker
{
    public class ActivitySourceConfig
    {
        private List<ActivitySourceSensorConfig> activationSensors;
        private List<ActivitySourceSensorConfig> deactivationSensors;

        public List<ActivitySourceSensorConfig> ActivationSensors
        {
            get
            {
                List<ActivitySourceSensorConfig> result = this.activationSensors;
                return result;
            }

            set
            {
                this.activationSensors = value;
            }
        }

        public List<ActivitySourceSensorConfig> DeactivationSensors
        {
            get
            {
                List<ActivitySourceSensorConfig> result = this.deactivationSensors;
                return result;
            }

            set
            {
                this.deactivationSensors = value;
            }
        }
    }
}
