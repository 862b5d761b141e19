using System;

internal sealed partial class LicenseDataSource
{
    public sealed class LicenseUpdateEventArgs : EventArgs
    {
    }
}
