/*
 * Three independent flags, one each for the display, hibernate and sleep idle timeouts. With no
 * constructor they all start false, so none is disabled unless set.
 */
namespace GarmeVan.Configuration
{
	public class PowerSettingsConfig
	{
		private bool disableDisplayIdleTimeout;
		private bool disableHibernateIdleTimeout;
		private bool disableSleepIdleTimeout;

		public bool DisableDisplayIdleTimeout
		{
			get
			{
				return this.disableDisplayIdleTimeout;
			}
			set
			{
				this.disableDisplayIdleTimeout = value;
			}
		}
		public bool DisableHibernateIdleTimeout
		{
			get
			{
				return this.disableHibernateIdleTimeout;
			}
			set
			{
				this.disableHibernateIdleTimeout = value;
			}
		}
		public bool DisableSleepIdleTimeout
		{
			get
			{
				return this.disableSleepIdleTimeout;
			}
			set
			{
				this.disableSleepIdleTimeout = value;
			}
		}
	}

}
