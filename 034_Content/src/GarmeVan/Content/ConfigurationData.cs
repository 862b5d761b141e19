/*
 * Defines two mutable data holders: a name paired with a JSON object, and a name paired with a
 * Changed flag.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Content
{
    public class ConfigurationData
    {
        private string name;
        private JObject data;

        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        /// <summary>
        /// The setter stores the given JObject reference as is, null included.
        /// </summary>
        public JObject Data
        {
            get => this.data;
            set => this.data = value;
        }
    }

    public class ConfigurationResult
    {
        private string name;
        private bool changed;

        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        /// <summary>
        /// Changed is false until it is set.
        /// </summary>
        public bool Changed
        {
            get => this.changed;
            set => this.changed = value;
        }
    }
}
