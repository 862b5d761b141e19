using System;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client;

/// <summary>
/// Provides the mechanisms to send session notifications.
/// </summary>
public interface ISessionInformation
{
  event Action<(string applicationName, e_SystemActivityEvent eventKind, DateTimeOffset createdAt)>? AppEvent;
  event Action<(string userName, e_SystemActivityEvent eventKind)>? UserEvent;

  /// <summary>
  /// Forms and sends a session information object to the Remote Client service pipe.
  /// </summary>
  void SendSessionInformation(string sourceName, e_SystemActivityEvent activityEvent);

  /// <summary>
  /// Instructs a server to send a log message describing a system event.
  /// </summary>
  void SendSystemEvent(string sourceName, e_SystemActivityEvent activityEvent);

  /// <summary>
  /// Instructs a server to send a log message describing a logon event.
  /// </summary>
  void SendUserEvent(string fullUserName, e_SystemActivityEvent activityEvent);

  /// <summary>
  /// Instructs a server to send a log message describing an application
  /// in which the session has just taken part. The applicationName argument
  /// should be a value that could be looked up in SystemMonitoringConfigurationTable of Longinus database.
  /// </summary>
  void SendAppEvent(string applicationName, e_SystemActivityEvent activityEvent);

  void SendAppEvent(string applicationName, e_SystemActivityEvent activityEvent, DateTimeOffset createdAt);

  /// <summary>
  /// Composes a log message and sends it to the Remote Client service pipe.
  /// <para>
  /// Called when an application has been started, although other instance is already running.
  /// </para>
  /// </summary>
  void SendDuplicateOfAppStarted(string applicationName);

  /// <summary>
  /// Composes a log message and sends it to the Remote Client service pipe.
  /// <para>
  /// Called when an application has been closed, although other instance is already running.
  /// </para>
  /// </summary>
  void SendDuplicateOfAppClosed(string applicationName);

  void SendAppIdleEvent(string applicationName, int delayInSeconds);
}
