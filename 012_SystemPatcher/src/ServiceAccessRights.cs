using System;

namespace GarmeVan.Service
{
    /// <summary>Access rights on a Windows service object (winsvc.h).</summary>
    [Flags]
    public enum ServiceAccessRights
    {
        QueryConfig = 0x0001,
        ChangeConfig = 0x0002,
        QueryStatus = 0x0004,
        EnumerateDependents = 0x0008,
        Start = 0x0010,
        Stop = 0x0020,
        PauseContinue = 0x0040,
        Interrogate = 0x0080,
        UserDefinedControl = 0x0100,
        Delete = 0x10000,
        ReadControl = 0x20000,
        WriteDac = 0x40000,
        WriteOwner = 0x80000,
        AllAccess = 0xF01FF
    }
}
