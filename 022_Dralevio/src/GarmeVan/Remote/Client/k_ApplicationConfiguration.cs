using System.IO;

using Dralevio.Configuration;
using Dralevio.Longinus.Common;

namespace GarmeVan.Remote.Client;

/// <summary>
/// Describes a monitored application.
/// </summary>
[ConfigurationElement]
public class k_ApplicationConfiguration
{
  #region Constructors (1)

  /// <summary>
  /// Initializes a new instance of the k_ApplicationConfiguration class.
  /// </summary>
  public k_ApplicationConfiguration()
  {
    Start = true;
    StartTopMost = false;
    StartMaximized = false;
    RestartCheckTimeInS = -1;
    MinFailuresInTime = -1;
    ScrSvrForUsage = false;
    SendSessionCommands = true;
    ConfiguredFeatures = ClientProductFeatures.All;
  }

  #endregion Constructors

  #region Properties (12)

  /// <summary>
  /// The run arguments for the application.
  /// </summary>
  [ConfigurationProperty]
  public string? Arguments { get; set; }

  /// <summary>
  /// The path to the application executable.
  /// </summary>
  [ConfigurationProperty]
  public string? Executable { get; set; }

  /// <summary>
  /// Gets or sets the number of failed restart attempts after that the application is considered as failed 
  /// and needs manual intervention to restart it. -1 disables this feature.
  /// </summary>
  [ConfigurationProperty]
  public int MinFailuresInTime { get; set; }

  /// <summary>
  /// Gets or sets the display name of the application.
  /// </summary>
  [ConfigurationProperty]
  public string DisplayName { get; set; }

  /// <summary>
  /// Gets UniqueName of the application. If Executable is null, DisplayName is used instead.
  /// </summary>
  public string? UniqueName
  {
    get
    {
      if (Executable == null)
      {
        return DisplayName;
      }
      else
      {
        return Path.GetFileNameWithoutExtension(Executable);
      }
    }
  }


  /// <summary>
  /// Gets or sets the time between a failure detection and a restart attempt in seconds. -1 keeps the application in a failed state.
  /// Processes with restart configured are restarted right after a failure. -1 is useful for reports generataion e.g. with wkhtmltopdf tool.
  /// </summary>
  [ConfigurationProperty]
  public int RestartCheckTimeInS { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether to activate the monitored program when the user desktop is activated after an inactivity period.
  /// </summary>
  [ConfigurationProperty]
  public bool ScrSvrForUsage { get; set; }

  /// <summary>
  /// Gets or sets the value indicating that the application will send the state to GarmeVan.
  /// This is usually an overkill for an enduser application, but necessary for the GarmeVan.
  /// </summary>
  [ConfigurationProperty]
  public bool SendSessionCommands { get; set; }

  /// <summary>
  /// Gets or sets the value indicating whether the application should be started automatically.
  /// </summary>
  [ConfigurationProperty]
  public bool Start { get; set; }

  /// <summary>
  /// Gets or sets value indicating whether to start the monitored program maximized.
  /// </summary>
  [ConfigurationProperty]
  public bool StartMaximized { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether to start the monitored program topmost.
  /// </summary>
  [ConfigurationProperty]
  public bool StartTopMost { get; set; }

  /// <summary>
  /// This property should be set in the compiled version.
  /// </summary>
  public ClientProductFeatures ConfiguredFeatures { get; set; }

  #endregion Properties
}
