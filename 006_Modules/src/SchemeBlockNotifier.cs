/*
 * A notification for a URL blocked because of its scheme: the base class receives the title
 * "Unauthorized scheme", and firing hands the blocked URL and tab to the scheme blocker.
 */
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.WebFilter;

internal sealed class SchemeBlockNotifier : NotificationBase
	{
		public SchemeBlockNotifier(ISchemeBlocker schemeBlocker, IBrowserHelper browser, string URL, bool Browser, bool user, GarmeVan.Modules.Contracts.Browsers.ITab tab) : base(browser, URL, Browser, user, tab, "Unauthorized scheme")
		{
			this.schemeBlocker = schemeBlocker;
		}

		public override void FireNotification()
		{
			schemeBlocker.FireSchemeBlocked(blockedUrl, tab);
		}

		private readonly ISchemeBlocker schemeBlocker;
	}
