/*
 * Holds one factor for the work-area reducer; it is data only.
 */
namespace GarmeVan.Configuration
{


    public class WorkAreaReducerConfig
    {
        public double Factor { get; set; }
    }
}
