/*
 * Holds fullscreen options for a browser window; a new instance both hides the taskbar and shows
 * an exit control unless a caller clears those flags.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
	public class BrowserFullscreenSettings
	{
		public bool HideTaskbar = true;

		public bool ShowExitControl = true;
	}
}
