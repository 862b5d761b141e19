/*
 * Describes where to place an accessibility menu relative to the bounds of the element that opened
 * it. Horizontal and vertical placement options are given as arrays.
 */
using GarmeVan.Configuration;

// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public class AccessibilityMenuDialogSettings
    {
        Rectangle _OpenerBounds;

        public Rectangle OpenerBounds
        {
            get { return this._OpenerBounds; }
            set { this._OpenerBounds = value; }
        }

        /// <summary>
        /// Both placement arrays are null until assigned.
        /// </summary>
        MenuHorizontalPlacement[] _HorizontalPlacement;

        public MenuHorizontalPlacement[] HorizontalPlacement
        {
            get { return this._HorizontalPlacement; }
            set { this._HorizontalPlacement = value; }
        }

        MenuVerticalPlacement[] _VerticalPlacement;

        public MenuVerticalPlacement[] VerticalPlacement
        {
            get { return this._VerticalPlacement; }
            set { this._VerticalPlacement = value; }
        }
    }
}
