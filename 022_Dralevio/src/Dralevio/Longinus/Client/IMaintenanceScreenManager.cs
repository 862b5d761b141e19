namespace Dralevio.Longinus.Client;

/// <summary>
/// Shows and hides the maintenance screen.
/// </summary>
public interface IMaintenanceScreenManager
{
  bool IsOn { get; }

  void Activate();

  void Deactivate();
}
