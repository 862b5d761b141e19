/*
 * Holds two window settings for a launched process; the constructor explicitly sets WindowStyle to
 * Normal, and NoWindow starts false.
 */
namespace GarmeVan.Configuration
{
	public class WatchdogProcessWindowConfig
	{
		private bool noWindow;

		private WindowStyle windowStyle;

		public bool NoWindow
		{
			get
			{
				return noWindow;
			}
			set
			{
				noWindow = value;
			}
		}

		public WindowStyle WindowStyle
		{
			get
			{
				return windowStyle;
			}
			set
			{
				windowStyle = value;
			}
		}

		public WatchdogProcessWindowConfig()
		{
			WindowStyle = GarmeVan.Configuration.WindowStyle.Normal;
		}
	}
}
