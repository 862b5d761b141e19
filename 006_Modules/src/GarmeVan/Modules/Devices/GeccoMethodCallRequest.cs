/*
 * A method name and its parameters; the parameters start as an empty JSON array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Devices
{
    public class GeccoMethodCallRequest
    {
        public string Method;
        public JArray Parameters = new JArray();
    }
}
