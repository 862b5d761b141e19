/*
 * Tracks outstanding requests by integer id, so a response that arrives later completes the
 * matching task. Create registers a request whose Task the caller awaits. SetResult or
 * SetException completes the request and removes it, and an unknown id is ignored. Dispose fails
 * every remaining request with InvalidOperationException. A single lock guards the dictionary, and
 * the nested locking in GetPendingRequest and Dispose works because C# locks are reentrant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JsonRPC.Exceptions;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;

sealed class PendingRequestRegistry : IDisposable
{
    private readonly object _pendingLock = new object();

    private Dictionary<int, PendingRequest> _pending = new Dictionary<int, PendingRequest>();

    public PendingRequestRegistry()
    {
    }

    public PendingRequest Create()
    {
        var pr = new PendingRequest();

        lock (this._pendingLock)
        {
            _pending.Add(pr.Id, pr);
        }

        return pr;
    }

    public void SetException(int id, Exception e)
    {
        lock (this._pendingLock)
        {
            GetPendingRequest(id)?.CompleteWithException(e);

            // Removal happens under the same lock as completion. A second or late completion for
            // the same id finds no entry and does nothing, so the task source is never completed
            // twice.
            _pending.Remove(id);
        }
    }

    public void SetResult(int id, JToken result)
    {
        lock (this._pendingLock)
        {
            GetPendingRequest(id)?.CompleteWithResult(result);

            _pending.Remove(id);
        }
    }

    private PendingRequest GetPendingRequest(int id)
    {
        lock (this._pendingLock)
        {
            _pending.TryGetValue(id, out var pr);

            return pr;
        }
    }

    public void Dispose()
    {
        lock (this._pendingLock)
        {
            // The keys are copied to an array first, because SetException removes entries while
            // the loop runs.
            var keys = this._pending.Keys.ToArray();

            for (int i = 0; i < keys.Length; ++i)
            {
                int key = keys[i];
                SetException(key, new InvalidOperationException("JsonRpcExecutor was disposed"));
            }
        }
    }

    public sealed class PendingRequest
    {
        /// <summary>
        /// The static seed is shared by every PendingRequest, so each new request takes its id from
        /// one common source.
        /// </summary>
        static readonly IdIntValue s_idSeed = new IdIntValue(0);

        private readonly object _completionLock = new object();
        private readonly TaskCompletionSource<JToken> _tcs = new TaskCompletionSource<JToken>();
        private readonly int _id = s_idSeed.Next;

        public int Id => _id;

        public Task<JToken> Task => _tcs.Task;

        internal void CompleteWithException(Exception e)
        {
            lock (this._completionLock)
            {
                _tcs.SetException(e);
            }
        }

        internal void CompleteWithResult(JToken result)
        {
            lock (this._completionLock)
            {
                _tcs.SetResult(result);
            }
        }
    }
}
