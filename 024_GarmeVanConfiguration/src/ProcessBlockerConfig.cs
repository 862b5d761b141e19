/*
 * Enables or disables process blocking and holds the rule list as an array that stays null until
 * assigned.
 */
using System;

namespace GarmeVan.Configuration
{
	public class ProcessBlockerConfig
	{
		private Boolean enabled;
		private ProcessBlockRule[] rules;

		public Boolean Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}
		public ProcessBlockRule[] Rules
		{
			get
			{
				return this.rules;
			}
			set
			{
				this.rules = value;
			}
		}
	}

}
