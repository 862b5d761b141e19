using JsonRPC.Reflection;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Security.Claims;

namespace JsonRPC
{
    /// <summary>
    /// Allows to queue one or multiple tasks or actions for execution. Tasks are
    /// executed in a separate thread context and resource locks are not forcibly aquired.
    /// </summary>
    public interface ITaskProcessor
    {
        /// <summary>
        /// Gets an awaitable handler for the currently executed action.
        /// </summary>
        Task CurrentTask { get; }

        /// <summary>
        /// Enqueues a action for execution. <paramref name="action"/> is only allowed to be one of the following lambdas or
        /// anonymous methods: <see cref="Action"/>, <see cref="Func{T}"/>, <see cref="Func{T1,TResult}"/>, <see cref="Func{T1,T2,TResult}"/>,
        /// <see cref="Func{T1,T2,T3,TResult}"/>, <see cref="Func{T1,T2,T3,T4,TResult}"/>.
        /// </summary>
        Task Enqueue(Action action, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Enqueues a action for execution. <paramref name="action"/> is only allowed to be one of the following lambdas or
        /// anonymous methods: <see cref="Action"/>, <see cref="Func{T}"/>, <see cref="Func{T1,TResult}"/>, <see cref="Func{T1,T2,TResult}"/>,
        /// <see cref="Func{T1,T2,T3,TResult}"/>, <see cref="Func{T1,T2,T3,T4,TResult}"/>.
        /// </summary>
        Task<T> Enqueue<T>(Func<T> action, CancellationToken ct = default(CancellationToken));
    }

    public delegate Newtonsoft.Json.Linq.JToken HandleMethodCallDelegateSimple(Newtonsoft.Json.Linq.JToken[] parameters);
    public delegate Newtonsoft.Json.Linq.JToken HandleMethodCallDelegate(Newtonsoft.Json.Linq.JToken[] parameters, RPCMethodCallMetaData meta);
}
