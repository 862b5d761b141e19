/*
 * Describes a tab to be opened; by default the new tab is activated.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
	public class BrowserTabCreateSettings
	{
		public bool Activate = true;

		public BrowserTabEngine Engine;

		public string InitialUrl;

		public string Name;

		/// <summary>
		/// Left null when the caller has no preference; true or false is an explicit sandbox
		/// choice.
		/// </summary>
		public bool? Sandbox;
	}
}
