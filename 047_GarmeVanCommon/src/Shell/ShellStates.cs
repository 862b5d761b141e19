/*
 * Shell states, including the transitional Stopping and Starting values between settled ones.
 */
namespace GarmeVan.Common.Shell
{
	public enum ShellStates
	{
		None,
		Stopping,
		StartingExplorer,
		ExplorerShell,
		StartingCustom,
		CustomShell
	}
}
