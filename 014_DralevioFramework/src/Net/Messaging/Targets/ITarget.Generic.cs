/*
 * Declares a generic message target that extends the non-generic target with a typed asynchronous
 * handler.
 */
namespace Dralevio.Framework.Net.Messaging.Targets
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface ITarget<TConnectionContext, TMessageContext, TData, TResult> : ITarget
    {
        /// <summary>
        /// Takes connection context, message context, payload and cancellation token, and returns
        /// the result as a task.
        /// </summary>
        Task<TResult> HandleAsync(TConnectionContext executionContext, TMessageContext messageContext, TData data, CancellationToken cancellationToken);
    }
}
