/*
 * Describes a menu action: its items, their size, how many stay visible, and horizontal and
 * vertical placements, each given as an array.
 */
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class MenuActionConfig
    {
        public MenuHorizontalPlacement[]? HorizontalPlacement
        {
            get;
            set;
        }
        public ExecuteActionConfig[]? Items
        {
            get;
            set;
        }
        public long ItemSize
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so an absent value stays null rather than becoming 0.
        /// </summary>
        public long? MaxVisibleItems
        {
            get;
            set;
        }
        public MenuVerticalPlacement[]? VerticalPlacement
        {
            get;
            set;
        }
    }
}
