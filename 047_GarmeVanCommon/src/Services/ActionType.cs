/*
 * Enumerates the actions: none, restart, reboot or running a command.
 */
namespace GarmeVan.Common.Services
{
	public enum ActionType
	{
		None,
		Restart,
		Reboot,
		RunCommand
	}
}
