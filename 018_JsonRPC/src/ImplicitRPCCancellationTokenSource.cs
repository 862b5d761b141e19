/*
 * Adds a Cancel method that locks on the instance, and an implicit conversion to CancellationToken
 * that returns the base class's Token.
 */
using System.Threading;

namespace JsonRPC
{
    internal class ImplicitRPCCancellationTokenSource : RPCCancellationTokenSource, IImplicitRPCCancellationTokenSource
    {
        public void Cancel()
        {
            lock (this)
                CancellationTokenSource?.Cancel();
        }

        public static implicit operator CancellationToken (ImplicitRPCCancellationTokenSource source)
        {
            return source.Token;
        }
    }
}
