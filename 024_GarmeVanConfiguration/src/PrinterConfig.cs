/*
 * Settings for one printer, or for every printer when used as PrintMonitoringConfig.AllPrinters.
 * It holds visibility and dialog flags, a name, and job and page limits in a PrinterLimitsConfig.
 */
using System;

namespace GarmeVan.Configuration
{
	public class PrinterConfig
	{
		private bool isDefault;
		private bool keepPausedAfterGarmeVanExit;
		/// <summary>
		/// Null unless assigned, so code reading Limits must check for null before reading its
		/// fields.
		/// </summary>
		private PrinterLimitsConfig limits;
		private String name;
		private bool showInGarmeVanPrinterDialog;
		private bool showPrintJobQueueDialog;
		private bool userCanControlJobs;

		/// <summary>
		/// Only UserCanControlJobs defaults to true. The other flags stay false, and Name and
		/// Limits stay null until set.
		/// </summary>
		public PrinterConfig() : base()
		{
			this.UserCanControlJobs = true;
		}

		public bool IsDefault
		{
			get
			{
				return this.isDefault;
			}
			set
			{
				this.isDefault = value;
			}
		}
		public bool KeepPausedAfterGarmeVanExit
		{
			get
			{
				return this.keepPausedAfterGarmeVanExit;
			}
			set
			{
				this.keepPausedAfterGarmeVanExit = value;
			}
		}
		public PrinterLimitsConfig Limits
		{
			get
			{
				return this.limits;
			}
			set
			{
				this.limits = value;
			}
		}
		public String Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public bool ShowInGarmeVanPrinterDialog
		{
			get
			{
				return this.showInGarmeVanPrinterDialog;
			}
			set
			{
				this.showInGarmeVanPrinterDialog = value;
			}
		}
		public bool ShowPrintJobQueueDialog
		{
			get
			{
				return this.showPrintJobQueueDialog;
			}
			set
			{
				this.showPrintJobQueueDialog = value;
			}
		}
		public bool UserCanControlJobs
		{
			get
			{
				return this.userCanControlJobs;
			}
			set
			{
				this.userCanControlJobs = value;
			}
		}
	}

}
