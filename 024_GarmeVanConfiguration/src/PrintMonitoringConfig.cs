/*
 * Groups a PrinterConfig that applies to all printers with an array of per-printer PrinterConfig
 * entries. Both start null until assigned.
 */
namespace GarmeVan.Configuration
{
	public class PrintMonitoringConfig
	{
		private PrinterConfig allPrinters;
		private PrinterConfig[] printers;

		public PrinterConfig AllPrinters
		{
			get
			{
				return this.allPrinters;
			}
			set
			{
				this.allPrinters = value;
			}
		}
		public PrinterConfig[] Printers
		{
			get
			{
				return this.printers;
			}
			set
			{
				this.printers = value;
			}
		}
	}

}
