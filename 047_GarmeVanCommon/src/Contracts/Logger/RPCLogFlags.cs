using System;

namespace GarmeVan.Common.Contracts.Logger
{
    [Flags]
    public enum RPCLogFlags
    {
        None = 0,
        NotAuthorized = 1,
        ConnectionState = 2,
        Messages = 4,
        AllConnectionRelated = NotAuthorized | ConnectionState,
        All = NotAuthorized | ConnectionState | Messages
    }
}
