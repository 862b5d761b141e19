/*
 * Bit flags selecting which RPC activity is logged; values combine with |.
 */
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
        RpcCalls = 8,
        Errors = 16,
        RPC_Outgoing_Notifications = 32,
        AllConnectionRelated = NotAuthorized | ConnectionState,
        /// <summary>
        /// All is 7, covering NotAuthorized, ConnectionState and Messages; RpcCalls, Errors and
        /// RPC_Outgoing_Notifications must be added separately.
        /// </summary>
        All = NotAuthorized | ConnectionState | Messages
    }
}
