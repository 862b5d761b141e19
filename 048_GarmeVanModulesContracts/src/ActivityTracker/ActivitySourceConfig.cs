/*
 * Groups the sensor configurations that activate an activity source apart from those that
 * deactivate it. Both properties store and return the caller's list reference as given, with no
 * copy or null check, so a change made through either reference shows up in both.
 */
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
                return this.activationSensors;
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
                return this.deactivationSensors;
            }

            set
            {
                this.deactivationSensors = value;
            }
        }
    }
}
