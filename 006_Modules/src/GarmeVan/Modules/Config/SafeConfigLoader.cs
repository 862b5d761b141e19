/*
 * Wraps ConfigLoader so that a failed load is reported through a null result and collected
 * messages instead of an exception. It is built either from two message clients or from ready
 * file-system and content-service interfaces, and Load picks the matching ConfigLoader overload.
 * ReportLoadProblems then logs both the messages gathered here and the loaded configuration's own
 * errors and warnings.
 */
using System;
using System.Text;
using JsonRPC;
using Newtonsoft.Json;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.FileSystem;
using GarmeVan.Modules.Environment;

namespace GarmeVan.Modules.Config
{
    public class SafeConfigLoader
    {
        private readonly IContentService _contentService;
        private readonly MessageClient _messageClient;
        private readonly MessageClient _contentMessageClient;
        private readonly IFileSystem _fileSystem;
        private GarmeVanConfigWithMetaData _config;
        private bool _couldLoadConfig;
        private readonly StringBuilder _errorBuilder = new StringBuilder();

        /// <summary>
        /// The service client is stored in _contentMessageClient and the content client in
        /// _messageClient. Load passes them back in that order, so ConfigLoader receives them as
        /// they were given here.
        /// </summary>
        public SafeConfigLoader(MessageClient serviceMessageClient, MessageClient contentServiceMessageClient)
        {
            _contentMessageClient = serviceMessageClient;
            _messageClient = contentServiceMessageClient;
        }

        public SafeConfigLoader(IFileSystem garmeVanFileSystem, IContentService contentService)
        {
            _fileSystem = garmeVanFileSystem;
            _contentService = contentService;
        }

        public GarmeVanConfigWithMetaData Config
        {
            get => _config;
            private set => _config = value;
        }

        public bool CouldLoadConfig
        {
            get => _couldLoadConfig;
            private set => _couldLoadConfig = value;
        }

        /// <summary>
        /// Returns the configuration only when it loaded without deserialization errors, and null
        /// otherwise. Error text from the previous call is cleared first.
        /// </summary>
        public GarmeVanConfigWithMetaData Load()
        {
            _errorBuilder.Clear();

            // Only the message-client constructor sets this field, so these start checks apply
            // only in that mode.
            if (_contentMessageClient != null)
            {
                if (!_contentMessageClient.IsStarted)
                {
                    _errorBuilder.AppendLine("Service wurde nicht gestartet");
                    return null;
                }
                if (!_messageClient.IsStarted)
                {
                    _errorBuilder.AppendLine("Content-Service wurde nicht gestartet");
                    return null;
                }
            }

            var environmentHelper = new Environment.Environment(JsonSerializerHelper.CreateNew());
            // Both paths come from resolved string entries and have their environment placeholders
            // expanded before use.
            var configLocation = environmentHelper.Expand(StringResolver.GetString(-1889612228));
            var clientConfigurationPath = environmentHelper.Expand(StringResolver.GetString(-1889612269));

            Config = null;
            try
            {
                if (_contentMessageClient != null)
                {
                    Config = ConfigLoader.LoadConfig(configLocation, clientConfigurationPath, _contentMessageClient, _messageClient);
                }
                else
                {
                    Config = ConfigLoader.LoadConfig(configLocation, clientConfigurationPath, _fileSystem, _contentService);
                }
                // A configuration with load errors is still kept in Config, so ReportLoadProblems
                // can log its errors even though Load returns null for it.
                CouldLoadConfig = Config.LoadErrors.Length == 0;
            }
            catch (Exception ex)
            {
                // Any exception, including the start checks inside ConfigLoader, is turned into a
                // message here rather than rethrown.
                _errorBuilder.AppendLine(ex.Message);
                CouldLoadConfig = false;
            }
            if (!CouldLoadConfig)
            {
                return null;
            }
            return Config;
        }

        /// <summary>
        /// Logs the messages gathered by the last Load as one error entry, then logs the
        /// configuration's own errors and warnings when a Config exists.
        /// </summary>
        public void ReportLoadProblems(ILogger logger, string facility)
        {
            if (logger == null)
            {
                return;
            }
            if (_errorBuilder.Length > 0)
            {
                logger.Error("Konfiguration konnte nicht fehlerfrei geladen werden:" + _errorBuilder?.ToString(), facility);
            }

            Config?.ReportLoadProblems(logger, facility);
        }
    }
}
