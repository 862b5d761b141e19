/*
 * Names one sensor of an activity source; the name is stored as given and stays null until set.
 */
namespace GarmeVan.Modules.Contracts.ActivityTracker
{
    public class ActivitySourceSensorConfig
    {
        private string name;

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
    }
}
