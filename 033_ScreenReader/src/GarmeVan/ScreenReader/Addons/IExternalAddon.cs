/*
 * Extends IAddon by making Priority and Name settable, not only readable.
 */
using System;

namespace GarmeVan.ScreenReader.Addons
{
    public interface IExternalAddon : IAddon
    {
        int Priority { get; set; }

        String Name { get; set; }
    }
}
