/*
 * Applies the application's logging settings to NLog: console targets if requested and, on
 * Windows, an event-log target for errors. The public Configure stores the settings in static
 * fields, applies them once, and subscribes the private handler to
 * NLog.LogManager.ConfigurationChanged, so the settings are reapplied whenever NLog swaps in a new
 * configuration.
 */
using System.Runtime.InteropServices;
using NLog.Config;
using NLog.Layouts;
// ReSharper disable InconsistentNaming

namespace Dralevio.Framework.Diagnostic
{
    using System;
    using System.Diagnostics;
    using NLog;
    using NLog.Targets;

    public static class NLogConfigurator
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ILogger _logger = LoggerFactory.Default.Create(nameof(NLogConfigurator));
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static string _applicationName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static bool _consoleLogging;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static LogLevel _consoleLogLevel;

        public static void Configure(string applicationName, bool consoleLogging, LogLevel consoleLogLevel)
        {
            _consoleLogging = consoleLogging;
            _consoleLogLevel = consoleLogLevel;
            _applicationName = applicationName;

            Configure(null, null);
            NLog.LogManager.ConfigurationChanged += Configure;
        }

        private static void Configure(object sender, LoggingConfigurationChangedEventArgs e)
        {
            try
            {
                // Targets are added to the current configuration object, so an empty one is
                // created when none is loaded.
                if (NLog.LogManager.Configuration == null)
                {
                    NLog.LogManager.Configuration = new LoggingConfiguration();
                }

                if (_consoleLogging)
                {
                    NLogHelper.ConfigureConsoleLogging(_consoleLogLevel);
                }

                var isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
                // The event-log target is added only on Windows and only when an application name
                // was given, because that name becomes the event source.
                if (!string.IsNullOrEmpty(_applicationName) && isWindows)
                {
                    TryConfigureNLogEventLog();
                }

                // Loggers created before this point keep their old targets until
                // ReconfigExistingLoggers re-evaluates the rules.
                NLog.LogManager.ReconfigExistingLoggers();
                _logger.Info("Application Observer Service has been configured.");
            }
            catch (Exception exc)
            {
                // Failures are logged rather than thrown, so neither the startup call nor a
                // configuration reload is interrupted.
                _logger.Error(exc, "Failed to configure application observer service. {0}", exc.Message);
            }
        }

        private static void TryConfigureNLogEventLog()
        {
            var configuration = NLog.LogManager.Configuration;
            if (configuration == null)
            {
                NLog.LogManager.Configuration = configuration = new LoggingConfiguration();
            }

            var eventLogTargetName = "eventLog";
            // Skipped when a target named eventLog already exists, so repeated runs of the handler
            // add no duplicate target or rule.
            if (configuration.FindTargetByName(eventLogTargetName) == null)
            {
                var eventLogTarget = new EventLogTarget
                {
                    Log = nameof(Dralevio),
                    Source = _applicationName,
                    Layout = "${message}"
                };

                configuration.AddTarget(eventLogTargetName, eventLogTarget);
                // Error and Fatal events from every logger go to the event log.
                var eventLogRule = new LoggingRule("*", LogLevel.Error, eventLogTarget);
                configuration.LoggingRules.Add(eventLogRule);
            }
        }
    }
}
