/*
 * Windows versions as single-bit flags in a ulong, so a set of versions combines with |. Unknown
 * has no bit set, and All is 0x7FFFF, the nineteen bits from Win95 through WinServer. Example:
 * WinXP | Win7 is 0x220.
 */
using System;

namespace Dralevio.Common
{
  [Flags]
  public enum e_WindowsVersion : ulong
  {
    Unknown     = 0x00,
    Win95       = 0x01,
    Win98       = 0x02,
    WinME       = 0x04,
    WinNT       = 0x08,
    Win2000     = 0x10,
    WinXP       = 0x20,
    Win2003     = 0x40,
    WinVista    = 0x80,
    Win2008     = 0x100,
    Win7        = 0x200,
    Win7Server  = 0x400,
    Win8        = 0x800,
    Win2012     = 0x1000,
    Win8_1      = 0x2000,
    Win2012RC2  = 0x4000,
    Win10       = 0x8000,
    Win2016     = 0x10000,
    Win11       = 0x20000,
    WinServer   = 0x40000,

    All         = 0x7FFFF
  }
}
