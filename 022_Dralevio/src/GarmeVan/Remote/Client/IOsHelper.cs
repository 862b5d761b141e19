using System;

namespace GarmeVan.Remote.Client;

/// <summary>
/// Defines the properties and methods exposed by an object that wraps access to Win32 functionality.
/// </summary>
public interface IOsHelper
{
  #region Methods (5)

  /// <summary>
  /// Gets the update notification level.
  /// </summary>
  /// <remarks>
  /// <pre>
  /// 0 -> Never check for updates
  /// 1 -> Notify before download
  /// 2 -> Automatically download updates and notify when they are ready to install
  /// 3 -> Automatically download updates and install them on the schedule specified below
  /// </pre>
  /// </remarks>
  int GetUpdateNotificationLevel();

  void LogoffUser();

  void Restart();

  void Shutdown();

  /// <summary>
  /// Attempts to set the system time to the time passed in time.
  /// </summary>
  bool SetSystemTime(DateTimeOffset time);

  #endregion Methods
}
