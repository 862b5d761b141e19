/*
 * Plain data holders for particulate matter readings: counts per size threshold, concentrations,
 * and a payload pairing the two. Parameterless constructors leave every value 0, and the two
 * references in ParticulateMatterSensorData start out null.
 */
namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class ParticulateMatterCount
    {
        public int Greater03um;
        public int Greater05um;
		public int Greater100um;
        public int Greater10um;
        public int Greater25um;
        public int Greater50um;
        public ParticulateMatterCount()
        {
        }
        /// <summary>
        /// Parameters run in ascending threshold order, which differs from the field declaration
        /// order. Callers must pass the values positionally in this order.
        /// </summary>
        public ParticulateMatterCount(int greater03um, int greater05um, int greater10um, int greater25um, int greater50um, int greater100um)
        {
            Greater03um = greater03um;
            Greater05um = greater05um;
            Greater10um = greater10um;
            Greater25um = greater25um;
            Greater50um = greater50um;
            Greater100um = greater100um;
        }
    }

    public class ParticulateMatterConcentration
    {
        public int Pm10;
        public int Pm100;
        public int Pm25;
        public ParticulateMatterConcentration()
        {
        }
        /// <summary>
        /// The parameter order (pm10, pm25, pm100) differs from the field declaration order, so
        /// positional arguments must follow the constructor.
        /// </summary>
        public ParticulateMatterConcentration(int pm10, int pm25, int pm100)
        {
            Pm10 = pm10;
            Pm25 = pm25;
            Pm100 = pm100;

        }
    }

    public class ParticulateMatterSensorData
    {
        public ParticulateMatterCount Count;
        public ParticulateMatterConcentration Concentration;
    }
}
