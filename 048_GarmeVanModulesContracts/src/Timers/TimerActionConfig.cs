using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Contracts.Timers
{
    /// <summary>
    /// Pairs a name with a JObject configuration as two public fields.
    /// </summary>
    public class TimerActionConfig
    {
        public string Name;
        public JObject Config;
    }
}
