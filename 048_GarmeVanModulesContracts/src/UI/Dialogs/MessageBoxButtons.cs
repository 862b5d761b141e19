/*
 * Power-of-two flags let buttons combine: Ok | Cancel is 3, and Yes | No is 12.
 */
using System;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [Flags]
    public enum MessageBoxButtons
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8
    }
}
