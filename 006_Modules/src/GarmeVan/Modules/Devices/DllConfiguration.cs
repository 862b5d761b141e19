/*
 * Holds a bank host and a TID flags string as settable properties; the flags start as an empty
 * string, not null.
 */
using Connection.Layer.Csharp.Lib.src.Model;
using System;

namespace GarmeVan.Modules.Devices
{
    public class DllConfiguration
    {
        public BankHost BankHost { get => bankHost; set => bankHost = value; }
        private BankHost bankHost;

        public string TidFlags { get => tidFlags; set => tidFlags = value; }
        private string tidFlags = String.Empty;
    }
}
