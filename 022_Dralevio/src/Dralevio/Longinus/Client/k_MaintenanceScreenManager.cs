using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common.Blackboard;

namespace Dralevio.Longinus.Client;

/// <summary>
/// Turns the maintenance mode on and off through the blackboard flag Local.Client.MaintenanceModeIsOn.
/// </summary>
public class k_MaintenanceScreenManager : IMaintenanceScreenManager
{
  private static readonly string ms_Key = k_ClassPath<Local.Client.MaintenanceModeIsOn>.FN;

  private readonly IBlackboardManager mk_Blackboard;

  public k_MaintenanceScreenManager(IBlackboardManager blackboard)
  {
    mk_Blackboard = blackboard;
  }

  public bool IsOn => mk_Blackboard.GetNValue<bool>(ms_Key) == true;

  public void Activate() => mk_Blackboard.SetValue(ms_Key, true);

  public void Deactivate() => mk_Blackboard.SetValue(ms_Key, false);
}
