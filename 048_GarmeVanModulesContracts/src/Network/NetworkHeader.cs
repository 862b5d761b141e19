/*
 * One named header with any number of values. Values starts as a shared empty array rather than
 * null, but the setter still accepts null.
 */
namespace GarmeVan.Modules.Contracts.Network
{
    public class NetworkHeader
    {
        private string _name;
        private string[] _values = System.Array.Empty<string>();
        public NetworkHeader()
        {
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string[] Values
        {
            get => _values;
            set => _values = value;
        }
    }
}
