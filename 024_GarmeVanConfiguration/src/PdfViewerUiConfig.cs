/*
 * Flags for PDF viewer interface elements: download, find, page, print, save, zoom, the toolbar
 * and both side bars.
 */
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class PdfViewerUiConfig
    {
        /// <summary>
        /// No constructor sets these, so every flag is false until assigned.
        /// </summary>
        public bool Download
        {
            get;
            set;
        }
        public bool Find
        {
            get;
            set;
        }
        public bool LeftSideBar
        {
            get;
            set;
        }
        public bool Page
        {
            get;
            set;
        }
        public bool Print
        {
            get;
            set;
        }
        public bool RightSideBar
        {
            get;
            set;
        }
        public bool Save
        {
            get;
            set;
        }
        public bool Toolbar
        {
            get;
            set;
        }
        public bool Zoom
        {
            get;
            set;
        }
    }
}
