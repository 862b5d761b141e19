namespace GarmeVan.Common.Security.Patcher
{
    /// <summary>Values of Microsoft.Win32.RegistryHive, which RegistryPatchElement casts to.</summary>
    public enum RegistryPatchHive
    {
        ClassesRoot = unchecked((int)0x80000000),
        CurrentUser = unchecked((int)0x80000001),
        LocalMachine = unchecked((int)0x80000002),
        Users = unchecked((int)0x80000003),
        CurrentConfig = unchecked((int)0x80000005)
    }
}
