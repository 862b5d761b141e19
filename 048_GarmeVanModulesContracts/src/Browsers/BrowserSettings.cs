/*
 * Extends the shared browser configuration with the window placement, identity and filtering
 * options used to create a browser. X, Y, Width, Height and ParentWindowHandle are nullable, so
 * null means "not given" rather than zero. Visible starts true, and Session starts at the default
 * session type name.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.WebFilter;

namespace GarmeVan.Modules.Contracts.Browsers
{
	public class BrowserSettings : BrowserConfig
	{
		public bool DisableInteraction;

		public IApplication Application;

		public BrowserTabEngine Engine;

		public int? Height;

		public string InitialUrl;

		public string Name;

		public int? ParentWindowHandle;

		public string Session = HardcodedNames.SessionTypes.Default;

		/// <summary>
		/// Starts as an empty array, so code reading it can loop over it without a null check.
		/// </summary>
		public UrlBlockFilter[] UrlBlockFilters = new UrlBlockFilter[0];

		public bool Visible = true;

		public int? Width;

		public int? X;

		public int? Y;
	}
}
