/*
 * Top-level printing settings. It holds the behavior enums, an enabled switch and two dialog
 * flags, and nests the margin, monitoring and PDF configuration objects.
 */
namespace GarmeVan.Configuration
{
	public class PrintingConfig
	{
		private PrintBehavior behavior;
		/// <summary>
		/// A separate value from Behavior. Which of the two applies, depending on Enabled, is
		/// decided by consumers, not here.
		/// </summary>
		private DisabledPrintingBehavior behaviorWhenPrintingIsDisabled;
		/// <summary>
		/// Starts false, since no constructor sets it.
		/// </summary>
		private bool enabled;
		/// <summary>
		/// Margins, Monitoring and Pdf have no constructor defaults and start null, so each needs a
		/// null check before use.
		/// </summary>
		private PageMarginsConfig margins;
		private PrintMonitoringConfig monitoring;
		private PdfPrintingConfig pdf;
		private bool showPrinterErrorStatesDialog;
		private bool showPrintingDisabledDialog;

		public PrintBehavior Behavior
		{
			get
			{
				return this.behavior;
			}
			set
			{
				this.behavior = value;
			}
		}
		public DisabledPrintingBehavior BehaviorWhenPrintingIsDisabled
		{
			get
			{
				return this.behaviorWhenPrintingIsDisabled;
			}
			set
			{
				this.behaviorWhenPrintingIsDisabled = value;
			}
		}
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
		public PageMarginsConfig Margins
		{
			get
			{
				return this.margins;
			}
			set
			{
				this.margins = value;
			}
		}
		public PrintMonitoringConfig Monitoring
		{
			get
			{
				return this.monitoring;
			}
			set
			{
				this.monitoring = value;
			}
		}
		public PdfPrintingConfig Pdf
		{
			get
			{
				return this.pdf;
			}
			set
			{
				this.pdf = value;
			}
		}
		public bool ShowPrinterErrorStatesDialog
		{
			get
			{
				return this.showPrinterErrorStatesDialog;
			}
			set
			{
				this.showPrinterErrorStatesDialog = value;
			}
		}
		public bool ShowPrintingDisabledDialog
		{
			get
			{
				return this.showPrintingDisabledDialog;
			}
			set
			{
				this.showPrintingDisabledDialog = value;
			}
		}
	}

}
