/*
 * Holds string constants naming machine events: service stopped, service power, user session and
 * configuration modified.
 */
namespace Dralevio.Longinus.Client;

public static class MachineEvents
{
  #region Constants

  public const string ServiceStoppedEventName = "ServiceStopped";
  public const string ServicePowerEventName = "ServicePower";
  public const string UserSessionEventName = "Session.UserEvent";
  public const string ConfigModifiedEventName = "ConfigModified";

  #endregion Constants
}
