using System;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [Serializable]
    public class PageRange
    {
        /// <summary>
        ///  Gets the first page of the pages to print.
        /// </summary>
        public int From;

        /// <summary>
        /// Gets the last page of the pages to print.
        /// </summary>
        public int To;
    }
}
