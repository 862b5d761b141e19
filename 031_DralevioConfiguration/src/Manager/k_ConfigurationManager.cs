using System.Collections.Generic;

namespace Dralevio.Configuration.Manager
{
    /// <summary>
    /// Keeps configurations by name; GetElement throws where TryGetElement returns null.
    /// </summary>
    public class k_ConfigurationManager : IConfigurationManager
    {
        private readonly Dictionary<string, IConfiguration> mk_Configurations = new Dictionary<string, IConfiguration>();

        public string DefaultConfigurationName
        {
            get { return "Default"; }
        }

        public void AddConfiguration(string as_Name, IConfiguration ak_Configuration)
        {
            lock (mk_Configurations)
            {
                mk_Configurations[as_Name] = ak_Configuration;
            }
        }

        public IConfiguration GetConfiguration(string as_Name)
        {
            lock (mk_Configurations)
            {
                mk_Configurations.TryGetValue(as_Name, out IConfiguration lk_Configuration);
                return lk_Configuration;
            }
        }

        public T GetElement<T>(string as_ConfigurationName, string as_ElementPath) where T : class
        {
            T lk_Element = TryGetElement<T>(as_ConfigurationName, as_ElementPath);
            if (lk_Element == null)
            {
                throw k_ConfigurationNotFoundException.Create(as_ConfigurationName, as_ElementPath);
            }
            return lk_Element;
        }

        public T TryGetElement<T>(string as_ConfigurationName, string as_ElementPath) where T : class
        {
            return GetConfiguration(as_ConfigurationName)?.GetElement<T>(as_ElementPath);
        }
    }
}
