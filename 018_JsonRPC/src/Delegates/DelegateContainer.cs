/*
 * Declares a hook that receives a ClientConnectionEventCaller and a by-ref flag it can change, and
 * an invoker signature taking a target and an argument array.
 */
using JsonRPC.Messages.Client;
using JsonRPC.Statistics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Security.Claims;
using System.Transactions;

namespace JsonRPC.Delegates
{
    public delegate void CanCallEventEventHandler(ClientConnectionEventCaller caller, ref bool canCallEvent);

    public delegate object MethodCallInvokeDelegate(object instance, object[] types);

}
