/*
 * Reports how a popup request was handled, with either an existing tab, a new browser or a new tab
 * filled in.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
	public class BrowserTabPopupRequestResult
	{
		/// <summary>
		/// Starts true, so a result that no handler changes counts as blocked.
		/// </summary>
		public bool Blocked = true;

		public ITab ExistingTab;

		public IBrowser NewBrowser;

		public ITab NewTab;
	}
}
