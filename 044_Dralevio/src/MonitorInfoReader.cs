using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Dralevio.Common;
using Dralevio.Common.TerminalServices;
using Dralevio.Framework.Diagnostic;
using GarmeVan.Remote.Client.Instrumentation;

/// <summary>
/// Windows implementation of monitor helper API
/// </summary>
internal sealed class MonitorInfoReader : IMonitorHelper
{
    #region Private Static Fields

    private static readonly ILogger _logger;

    #endregion Private Static Fields

    #region Private Fields

    /// <summary>
    /// Gets the description of the host environment, i.e. name and MAC-address.
    /// </summary>
    private readonly IEnvironmentDescription _environment;

    #endregion Private Fields

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="MonitorInfoReader"/> class.
    /// </summary>
    /// <param name="environment">The environment.</param>
    public MonitorInfoReader(IEnvironmentDescription environment)
    {
        _environment = environment;
    }

    #endregion Constructor

    #region Static
    static MonitorInfoReader()
    {
        _logger = LoggerFactory.Default.Create(typeof(MonitorInfoReader));
    }
    #endregion

    #region IMonitorHelper Members

    public IEnumerable<MonitorInfo> GetMonitorInfo()
    {
        k_TerminalSession physicalConsole = k_TerminalSession.GetForPhysicalConsole();

        // get the user's temp folder for the console user and use this as a save location for the temporary file with all the monitor settings
        string tempPath;
        try
        {
            tempPath = physicalConsole.GetUserToken().GetUserTempPath();
        }
        catch (Exception)
        {
            // default to the GarmeVan folder if we cannot determine the temporary path of the console user. Hopefully the GarmeVan provider has access rights
            tempPath = Path.Combine(_environment.AppDirectory, "Temp");
        }

        if (!Directory.Exists(tempPath))
            Directory.CreateDirectory(tempPath);

        string tempFile = Path.Combine(tempPath, "LonginusMonitorSettings.txt");

        // make sure the file is not present
        DeleteTempFile(tempFile);

        // run the monitor settings tool in the same session as the current session. We cannot run in the session 0 because we do not have console desktop
        var executionArgs = string.Concat("\"", tempFile, "\"");
        var startInfo = new ProcessStartInfo(Path.Combine(_environment.AppDirectory, "Data/Provider/MonitorSettings.exe"), executionArgs);
        int executionResult;
        try
        {
            executionResult = physicalConsole.ExecuteProcess(startInfo, String.Empty, true, TimeSpan.FromSeconds(60));
        }
        catch (TimeoutException)
        {
            throw;
        }
        catch (Exception e)
        {
            _logger.Info(e, "Error while executing command {0}", e.Message);
            throw;
        }

        if (executionResult != /* ERROR_SUCCESS */ 0)
            throw new Win32Exception(executionResult);

        if (!File.Exists(tempFile))
            throw new Exception("Could not determine monitor settings");

        // parse it
        try
        {
            var monitors = new List<MonitorInfo>();

            MonitorInfo currentMonitor = null;

            // read the file and parse the content
            var lines = File.ReadAllLines(tempFile);
            foreach (var line in lines)
            {
                if (line.Contains("Monitor Name", StringComparison.OrdinalIgnoreCase))
                {
                    currentMonitor = new MonitorInfo();
                    currentMonitor.DeviceName = GetValue(line);
                    monitors.Add(currentMonitor);
                }
                else if (line.Contains("Bits Per Pixel", StringComparison.OrdinalIgnoreCase))
                {
                    currentMonitor.BitsPerPixel = GetIntValue(line);
                }
                else if (line.Contains("Resolution", StringComparison.OrdinalIgnoreCase))
                {
                    var resolution = GetValue(line);
                    var pos = resolution.IndexOf('x');
                    if (pos > 0)
                    {
                        currentMonitor.HorizontalResolution = int.Parse(resolution.Substring(0, pos));
                        currentMonitor.VerticalResolution = int.Parse(resolution.Substring(pos + 1));
                    }
                }
                else if (line.Contains("Primary Monitor", StringComparison.OrdinalIgnoreCase))
                {
                    currentMonitor.Primary = GetBoolValue(line);
                }

                if (line.Contains("Refresh Rate", StringComparison.OrdinalIgnoreCase))
                {
                    currentMonitor.RefreshRate = GetIntValue(line);
                }
            }

            return monitors;
        }
        catch (Exception e)
        {
            _logger.Info(e, "Could not determine monitor settings: {0}", e.Message);
            throw;
        }
        finally
        {
            DeleteTempFile(tempFile);
        }
    }

    #endregion IMonitorHelper Members

    #region private helper methods

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <param name="s">The s.</param>
    private static string GetValue(string s)
    {
        return s.Substring(s.IndexOf(':') + 1).Trim();
    }

    /// <summary>
    /// Gets the int value.
    /// </summary>
    /// <param name="s">The s.</param>
    private static int GetIntValue(string s)
    {
        if (!int.TryParse(s.Substring(s.IndexOf(':') + 1).Trim(), out var result))
            return 0;

        return result;
    }

    /// <summary>
    /// Gets the bool value.
    /// </summary>
    /// <param name="s">The s.</param>
    private static bool GetBoolValue(string s)
    {
        if (!bool.TryParse(s.Substring(s.IndexOf(':') + 1).Trim(), out var result))
            return false;

        return result;
    }

    /// <summary>
    /// Deletes the temp file.
    /// </summary>
    /// <param name="tempFile">The temp file.</param>
    private static void DeleteTempFile(string tempFile)
    {
        try
        {
            if (!String.IsNullOrEmpty(tempFile) && File.Exists(tempFile))
                File.Delete(tempFile);
        }
        catch
        {

        }
    }

    #endregion
}
