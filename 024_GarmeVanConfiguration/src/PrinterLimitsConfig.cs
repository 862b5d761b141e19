/*
 * Per-printer caps: an on/off switch, maximum job and page counts held as unbounded longs, and a
 * confirmation flag. Everything starts at zero or false, and nothing here enforces a range.
 */
namespace GarmeVan.Configuration
{
	public class PrinterLimitsConfig
	{
		private bool enabled;
		private long maxJobs;
		private long maxPages;
		private bool mustConfirmJobs;

		public bool Enabled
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
		public long MaxJobs
		{
			get
			{
				return this.maxJobs;
			}
			set
			{
				this.maxJobs = value;
			}
		}
		public long MaxPages
		{
			get
			{
				return this.maxPages;
			}
			set
			{
				this.maxPages = value;
			}
		}
		public bool MustConfirmJobs
		{
			get
			{
				return this.mustConfirmJobs;
			}
			set
			{
				this.mustConfirmJobs = value;
			}
		}
	}

}
