using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module.Dispatchers
{
    public interface ISharedDispatcher : IDisposable
    {
        string IntendedUsage { get; }

        SynchronizationContext SynchronizationContext { get; }

        void Invoke(Action callback, string currentActionDescription = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        TResult Invoke<TResult>(Func<TResult> callback, string currentActionDescription = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        Task InvokeAsync(Action callback, string currentActionDescription = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        Task<TResult> InvokeAsync<TResult>(Func<TResult> callback, string currentActionDescription = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    }
}
