/*
 * Tracks one registered message target with its serializer, deserializer and concurrency limit.
 * Callers open a session per message with CreateSession. Each session atomically raises a shared
 * counter when created and lowers it on Dispose. IsBusy compares that counter with the limit fixed
 * at construction.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Microsoft;

namespace Dralevio.Framework.Net.Messaging.Targets
{
    public class TargetInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int mInitialMaxConcurrency;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mConcurrency;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITarget mHandler;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<MessageContent, object> mDeserializer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<object, string> mSerializer;

        /// <summary>
        /// Target and deserializer must be non-null, but the serializer is not checked and may be
        /// stored as null. maxConcurrency is not validated, so a value of zero or less makes IsBusy
        /// true with no sessions open.
        /// </summary>
        public TargetInfo(
            ITarget target, 
            Func<object, string> serializer, 
            Func<MessageContent, object> deserializer, 
            int maxConcurrency)
        {
            Requires.NotNull(target, nameof(target));
            Requires.NotNull(deserializer, nameof(deserializer));

            mHandler = target;
            mDeserializer = deserializer;
            mSerializer = serializer;
            mInitialMaxConcurrency = maxConcurrency;
        }

        public ITarget Target => mHandler;

        public Func<MessageContent, object> Deserializer => mDeserializer;

        public Func<object, string> Serializer => mSerializer;

        /// <summary>
        /// With a limit of 2, two undisposed sessions give 2 &gt;= 2, so the target reports busy
        /// until one of them is disposed.
        /// </summary>
        public bool IsBusy => mConcurrency >= mInitialMaxConcurrency;

        public int Concurrency => mConcurrency;

        public IDisposable CreateSession()
        {
            return new TargetSession(this);
        }

        /// <summary>
        /// Holds only a reference, so every copy of this struct updates the same TargetInfo
        /// counter.
        /// </summary>
        private struct TargetSession : IDisposable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TargetInfo mTarget;

            public TargetSession(TargetInfo target)
            {
                mTarget = target;
                Interlocked.Increment(ref mTarget.mConcurrency);
            }

            public void Dispose()
            {
                Interlocked.Decrement(ref mTarget.mConcurrency);
            }
        }
    }
}
