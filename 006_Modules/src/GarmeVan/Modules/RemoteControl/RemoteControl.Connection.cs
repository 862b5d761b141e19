namespace GarmeVan.Modules.RemoteControl;

public partial class RemoteControl
{
	/// <summary>The hub connection is up: its error states are cleared and a session code is requested.</summary>
	private void OnConnectionOpen()
	{
		lock (_sync)
		{
			RemoveErrorStates(GarmeVan.Modules.Contracts.RemoteControl.Errors.Disabled, GarmeVan.Modules.Contracts.RemoteControl.Errors.ConnectingFailed, GarmeVan.Modules.Contracts.RemoteControl.Errors.ConnectionLost);
			RequestNewCode();
		}
	}
}
