/*
 * Extends the deserialized configuration with data gathered during the load: a trimmed JSON copy,
 * the version descriptor, and the error and warning texts. All of these are excluded from JSON
 * serialization and can only be set inside this assembly. ReportLoadProblems turns the collected
 * texts into at most one error log entry and one warning log entry.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Config
{
    public class GarmeVanConfigWithMetaData : GarmeVanConfig
    {
        private JObject _jsonData;
        private ConfigurationDescription _description;
        private string[] _loadErrors;
        private string[] _loadWarnings;

        /// <summary>
        /// JsonIgnore keeps these members out of any JObject built from this object, so Json does
        /// not contain itself or the load metadata.
        /// </summary>
        [JsonIgnore]
        public JObject Json
        {
            get => _jsonData;
            internal set => _jsonData = value;
        }

        /// <summary>
        /// Configuration descriptor, contains name, version.
        /// </summary>
        [JsonIgnore]
        public ConfigurationDescription ConfigurationDescription
        {
            get => _description;
            internal set => _description = value;
        }

        /// <summary>
        /// List of errors that happend while loading config.
        /// </summary>
        [JsonIgnore]
        public string[] LoadErrors
        {
            get => _loadErrors;
            internal set => _loadErrors = value;
        }

        /// <summary>
        /// List of warnings that happend while loading config.
        /// </summary>
        [JsonIgnore]
        public string[] LoadWarnings
        {
            get => _loadWarnings;
            internal set => _loadWarnings = value;
        }

        /// <summary>
        /// Does nothing without a logger. LoadErrors and LoadWarnings must be non-null, which holds
        /// for objects produced by ConfigLoader. Errors become one logger.Error call and warnings
        /// one logger.Warn call, each made of a header followed by one "- " line per entry, so two
        /// errors give the header plus two bullet lines.
        /// </summary>
        public void ReportLoadProblems(ILogger logger, string facility)
        {
            if (logger == null)
            {
                return;
            }

            if (LoadErrors.Length > 0)
            {
                var builder = new StringWriter();
                builder.Write("Fehler/Fehlende Eigenschaften der Konfiguration:\r\n---\r\n");
                foreach (var error in LoadErrors)
                {
                    builder.Write("\r\n- " + error);
                }
                logger.Error(builder.ToString(), facility);
            }

            if (LoadWarnings.Length > 0)
            {
                var builder = new StringWriter();
                builder.Write("Warnungen für Konfiguration gefunden:\r\n---\r\n");
                var hideServerUnreachableWarnings = false;
                foreach (var error in LoadWarnings)
                {
                    if (!hideServerUnreachableWarnings && error.Contains("ServerUrl"))
                    {
                        hideServerUnreachableWarnings = true;
                    }

                    builder.Write("\r\n- " + error);
                }
                logger.Warn(builder.ToString(), facility);
            }
        }
    }
}
