/*
 * Pointer message state bits; the Flags attribute lets them combine, so INCONTACT | FIRSTBUTTON
 * gives 0x14.
 */
using System;

namespace GarmeVan.Modules.Devices.MouseHook
{
    [Flags]
    public enum PointerMessageFlags
    {
        NEW = 0x1,
        INRANGE = 0x2,
        INCONTACT = 0x4,
        FIRSTBUTTON = 0x10,
        SECONDBUTTON = 0x20,
        THIRDBUTTON = 0x40,
        FOURTHBUTTON = 0x80,
        FIFTHBUTTON = 0x100,
        PRIMARY = 0x2000,
        CONFIDENCE = 0x4000,
        CANCELED = 0x8000
    }
}
