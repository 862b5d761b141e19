/*
 * Maps a MonitorReference to an integer monitor index.
 */
namespace GarmeVan.Configuration
{
    public static class MonitorReferenceExtension
    {
        /// <summary>
        /// None gives -1 and Primary gives -2; any other member is shifted down by two, so one with
        /// underlying value 3 gives 1.
        /// </summary>
        public static int ToMonitorIndex(this MonitorReference that)
        {
            switch (that)
            {
                case MonitorReference.None:
                    return -1;
                case MonitorReference.Primary:
                    return -2;
                default:
                    return (int)that - 2;
            }
        }
    }
}
