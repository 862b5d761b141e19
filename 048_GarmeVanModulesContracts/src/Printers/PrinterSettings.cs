/*
 * Holds a printer's hard margins and page size. Clone is shallow, so both objects stay shared with
 * the copy.
 */
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Printers
{
    public class PrinterSettings
    {
        public PageMarginsConfig HardMargins = new PageMarginsConfig();
        public PageSizeConfig PageSize = new PageSizeConfig();

        public PrinterSettings Clone()
        {
            return (PrinterSettings)MemberwiseClone();
        }
    }
}
