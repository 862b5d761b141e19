using System;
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

        /// <summary>The element where a reader of the configuration's source holds its path, else null.</summary>
        public T TryGetElement<T>(string as_ConfigurationName, string as_ElementPath) where T : class
        {
            IConfiguration lk_Configuration = GetConfiguration(as_ConfigurationName);
            return lk_Configuration != null && SourceHolds(lk_Configuration.Source, as_ElementPath) ? lk_Configuration.GetElement<T>(as_ElementPath) : null;
        }

        /// <summary>Opens the readers as k_Configuration does (a required one that fails to open throws) and looks for the path.</summary>
        private static bool SourceHolds(IConfigurationSource ak_Source, string as_ElementPath)
        {
            foreach (k_ReaderInfo lk_ReaderInfo in ak_Source.ReaderInfos)
            {
                try
                {
                    lk_ReaderInfo.Reader.Open();
                }
                catch (Exception)
                {
                    lk_ReaderInfo.Reader.Close();
                    if (lk_ReaderInfo.Required)
                    {
                        throw;
                    }
                    continue;
                }

                try
                {
                    if (lk_ReaderInfo.Reader.MoveTo(as_ElementPath))
                    {
                        return true;
                    }
                }
                finally
                {
                    lk_ReaderInfo.Reader.Close();
                }
            }
            return false;
        }
    }
}
