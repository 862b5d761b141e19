using System.Collections.Generic;

namespace Dralevio.Configuration.ConfigFile
{
    /// <summary>
    /// Keeps the configuration file of each named configuration.
    /// </summary>
    public class k_ConfigFileManager : IConfigFileManager
    {
        private readonly Dictionary<string, IConfigFileSource> mk_Files = new Dictionary<string, IConfigFileSource>();

        public void AddConfigFile(string as_Name, IConfigFileSource ak_Source)
        {
            lock (mk_Files)
            {
                mk_Files[as_Name] = ak_Source;
            }
        }

        /// <summary>The file of the named configuration; k_ConfigurationNotFoundException where there is none.</summary>
        public IConfigFileSource GetConfigFile(string as_Name)
        {
            lock (mk_Files)
            {
                if (mk_Files.TryGetValue(as_Name, out IConfigFileSource lk_Source))
                {
                    return lk_Source;
                }
            }
            throw k_ConfigurationNotFoundException.Create(as_Name);
        }
    }
}
