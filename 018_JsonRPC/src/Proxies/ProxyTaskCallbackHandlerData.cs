/*
 * Bridges a callback-style reply to a Task. Each instance owns a wait handle: the handler from the
 * constructor records a result or exception and sets the handle. A thread-pool wait registered in
 * ToTask then completes the TaskCompletionSource, and a client disconnect records a
 * NotConnectedException the same way. The first outcome wins and later ones are ignored, and every
 * state change happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC.Exceptions;

namespace JsonRPC.Proxies {
    static class ProxyTaskCallbackHandlerData {
        public static Task ToTask(MessageClient client, out TaskReturnEventHandler<object> handler) {
            var data = new ProxyTaskCallbackHandlerData<object>(client, out handler);
            return data.ToTask();
        }

        public static Task<TResult> ToTask<TResult>(MessageClient client, out TaskReturnEventHandler<TResult> handler) {
            var data = new ProxyTaskCallbackHandlerData<TResult>(client, out handler);
            return data.ToTask();
        }
    }

    class ProxyTaskCallbackHandlerData<TResult> {
        private readonly object syncRoot = new object();

        private bool isFinished = false;

        public readonly Type ResultType = typeof(TResult);
        private ManualResetEvent waitHandle = new ManualResetEvent(false);

        private RegisteredWaitHandle registeredWaitHandle;

        private TaskCompletionSource<TResult> tcs;

        private MessageClient messageClient;


        internal ProxyTaskCallbackHandlerData(MessageClient client, out TaskReturnEventHandler<TResult> handler) {
            this.messageClient = client;

            // A non-null exception wins over any result passed alongside it.
            handler = (result, exception) => {
                if (exception != null) {
                    SetException(exception);
                    return;
                }
                SetResult(result);
            };
        }

        public Exception Exception { get; private set; }

        public TResult Result { get; private set; }

        public void SetException(Exception exception) {
            lock (syncRoot) {
                if (isFinished) {
                    // Note: You cannot set a result for a completed task
                    return;
                }

                // A null handle means the task has already been completed and cleaned up.
                if (waitHandle == null) {
                    return;
                }

                this.Exception = exception;
                isFinished = true;
                waitHandle.Set();
            }
        }

        public void SetResult(object result) {
            lock (syncRoot) {
                if (isFinished) {
                    // Note: You cannot set a result for a completed task
                    return;
                }

                if (waitHandle == null) {
                    return;
                }

                try {
                    // Replies are converted to TResult: for an enum, "Red" is parsed by name and 1
                    // by value; a long 42 becomes int 42 through ChangeType; other values are
                    // cast.
                    if (result != null && ResultType.IsEnum) {
                        if (result is string) {
                            Result = (TResult)Enum.Parse(ResultType, result.ToString());

                        } else {
                            Result = (TResult)Enum.ToObject(ResultType, result);
                        }
                    } else if (result is IConvertible) {
                        Result = (TResult)Convert.ChangeType(result, ResultType);
                    } else {
                        Result = (TResult)result;
                    }
                } catch (Exception ex) {
                    this.Exception = ex;
                }

                isFinished = true;
                waitHandle.Set();
            }
        }

        public Task<TResult> ToTask() {
            // Holding the lock keeps the pool callback, which takes the same lock, from running
            // before tcs and the registration are assigned, even when the disconnect check below
            // sets the handle at once.
            lock (syncRoot) {
                messageClient.Disconnected += OnClientDisconnected;

                tcs = new TaskCompletionSource<TResult>();
                // The wait has no timeout (-1) and fires once.
                registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle, OnWaitHandleCompleted, null, -1, true);

                if (this.messageClient.IsStarted == false) {
                    // Already disconnected
                    OnClientDisconnected(messageClient);
                }

                return tcs.Task;
            }
        }

        private void OnWaitHandleCompleted(object state, bool timedOut) {
            lock (syncRoot) {
                // The handle is disposed and nulled after the single completion, which also turns
                // later SetResult and SetException calls into no-ops.
                messageClient.Disconnected -= OnClientDisconnected;

                registeredWaitHandle.Unregister(null);
                waitHandle.Dispose();
                waitHandle = null;

                if (Exception != null) {
                    // Cancellation gives a canceled task rather than a faulted one, and nested
                    // aggregates are flattened so the task holds the leaf exceptions.
                    if (Exception is OperationCanceledException) {
                        tcs.SetCanceled();
                        return;
                    }

                    switch (Exception) {
                        case AggregateException aggregateEx:
                            tcs.SetException(Flatten(aggregateEx));
                            break;
                        default:
                            tcs.SetException(Exception);
                            break;
                    }

                    return;
                }

                tcs.SetResult(Result);
            }
        }

        private void OnClientDisconnected(MessageClient client) {
            // Unsubscribing again does nothing if the wait callback has already removed the
            // handler.
            SetException(new NotConnectedException("RPC Client has been disconnected."));
            messageClient.Disconnected -= OnClientDisconnected;
        }

        /// <summary>
        /// Walks depth-first with a stack: Aggregate(A, Aggregate(B, C)) yields A, then B and C.
        /// </summary>
        private static IEnumerable<Exception> Flatten(AggregateException exception) {
            var stack = new Stack<AggregateException>();

            stack.Push(exception);

            while (stack.Any()) {
                var current = stack.Pop();
                foreach (var inner in current.InnerExceptions) {
                    if (inner is AggregateException innerAggregate) {
                        stack.Push(innerAggregate);
                    } else {
                        yield return inner;
                    }
                }
            }
        }
    }
}
