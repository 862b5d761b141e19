using System;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net;

/// <summary>
/// A descriptor to communicate the session state.
/// </summary>
[Serializable]
public class k_SessionEventInfo
{
  #region Constructors (2)

  /// <summary>
  /// A convenience copy constructor.
  /// </summary>
  public k_SessionEventInfo(string source, e_SystemActivityEvent systemEvent)
      : this(DateTime.UtcNow, source, systemEvent)
  {
  }

  /// <summary>
  /// A copy constructor. 
  /// </summary>
  public k_SessionEventInfo(DateTime createdUtc, string source, e_SystemActivityEvent systemEvent)
  {
    Created = createdUtc;
    Event = systemEvent;
    Source = source;
  }

  #endregion Constructors

  #region Properties (4)

  /// <summary>
  /// Gets or sets a time when the event was initiated.
  /// </summary>
  public DateTime Created { get; set; }

  /// <summary>
  /// Gets or sets the event that has occured.
  /// </summary>
  public e_SystemActivityEvent Event { get; set; }

  /// <summary>
  /// Gets or sets the object that has caused the event.
  /// </summary>
  public string Source { get; set; }


  public bool HighPriority => Event == e_SystemActivityEvent.DesktopSwitch ||
      Event == e_SystemActivityEvent.PowerManagementSuspend ||
      Event == e_SystemActivityEvent.PowerManagementResume;


  #endregion Properties
}
