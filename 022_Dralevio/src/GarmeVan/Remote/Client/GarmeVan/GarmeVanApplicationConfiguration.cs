using System;
using System.IO;

using Dralevio.Common;
using Dralevio.Longinus.Common;

namespace GarmeVan.Remote.Client.GarmeVan;

/// <summary>
/// Contains the configuration for the GarmeVan service.
/// </summary>
public class GarmeVanApplicationConfiguration : k_ApplicationConfiguration
{
  #region Constructors (1)

  /// <summary>
  /// Initializes a new instance of the GarmeVanApplicationConfiguration class.
  /// </summary>
  public GarmeVanApplicationConfiguration(IEnvironmentDescription environment)
  {
    var path = environment.ExpandPath(@"%GarmeVanPath%\GarmeVan.exe");
    if (File.Exists(path))
    {
      Executable = path;
      DefConfigPath = environment.ExpandPath(Path.Combine(@"%GarmeVanPath%\Config", "DefaultConfig.json"));
      SecondConfigPath = environment.ExpandPath(Path.Combine(@"%GarmeVanPath%\Config", "ClientConfig.json"));
    }

    Arguments = null;
    MinFailuresInTime = -1;
    DisplayName = "GarmeVan";
    RestartCheckTimeInS = -1;
    ScrSvrForUsage = false;
    SendSessionCommands = false;
    Start = false;
    StartMaximized = false;
    StartTopMost = false;
  }

  #endregion Constructors

  #region Properties (3)


  /// <summary>
  /// "<GarmeVan program folder>\Config\DefaultConfig.json".
  /// </summary>
  public string DefConfigPath { get; private set; }

  /// <summary>
  /// Gets the path to the GarmeVan secondary configuration file. "<GarmeVan program folder>\Config\ClientConfig.json".
  /// </summary>
  public string SecondConfigPath { get; private set; }

  public Version? ExecutableVersion
  {
    get
    {
      var filePath = Executable;
      if (filePath == null)
      {
        return null;
      }
      var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
      if (info.FileVersion == null)
      {
        return null;
      }
      return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
    }
  }

  #endregion Properties
}
