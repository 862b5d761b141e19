/*
 * Plain data holder for client start settings: an optional timeout, a fail-early flag and a
 * cancellation token.
 */
using System;
using System.Threading;

namespace JsonRPC
{
    public class MessageClientStartOptions
    {
        public TimeSpan? Timeout;
        public bool FailEarlyWhenNoServerExists;
        public CancellationToken CancellationToken;
    }
}
