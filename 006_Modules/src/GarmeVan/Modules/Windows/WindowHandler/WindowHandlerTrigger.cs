/*
 * Bit flags choosing what triggers a window handler; combine them with bitwise OR.
 */
using System;

namespace GarmeVan.Modules.Windows.WindowHandler
{
    [Flags]
    public enum WindowHandlerTrigger
    {
        None = 0,
        Visibility = 32,
        PositionAndSize = 16,
        Tag = 8,
        Application = 4,
        Title = 2,
        Creation = 1,
        Interval = 64,
        /// <summary>
        /// -1 sets every bit, so All contains each flag above.
        /// </summary>
        All = -1
    }
}
