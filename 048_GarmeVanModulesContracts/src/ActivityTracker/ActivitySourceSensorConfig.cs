namespace GarmeVan.Modules.Contracts.ActivityTracker
{
    public class ActivitySourceSensorConfig
    {
        private string name;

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
    }
}
