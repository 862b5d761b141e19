/*
 * Collects the inputs for one navigation restriction check: the URL, the frame it targets, and
 * flags that skip individual blockers. Notifications are allowed and FrameName holds the
 * main-frame name when an instance is created.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
	public class NavigationRestrictionCheckSettings
	{
		public bool AllowBlockNotifications
		{
			get;
			set;
		} = true;


		public string FrameName
		{
			get;
			set;
		} = HardcodedNames.MainFrameName;


		public bool IgnoreSchemeBlocker
		{
			get;
			set;
		}

		public bool IgnoreSiteClassificator
		{
			get;
			set;
		}

		public bool IgnoreUrlBlocker
		{
			get;
			set;
		}

		/// <summary>
		/// Starts false even though FrameName starts at the main-frame name; callers set the two
		/// separately.
		/// </summary>
		public bool IsMainFrame
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		/// <summary>
		/// Defaults to an empty array rather than null, so an unset chain reads as having no
		/// frames.
		/// </summary>
		public string[] TopToTargetFrameUrls
		{
			get;
			set;
		} = new string[0];
	}
}
