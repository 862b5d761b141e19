/*
 * Carries the PDF printing type plus an executable path and an arguments template, both optional.
 */
using System;
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    
    public class PdfPrintingConfig
    {
        public string? ExecutableArgumentsTemplate
        {
            get;
            set;
        }
        public string? ExecutablePath
        {
            get;
            set;
        }
        public PdfPrintingType Type
        {
            get;
            set;
        }
    }
}
