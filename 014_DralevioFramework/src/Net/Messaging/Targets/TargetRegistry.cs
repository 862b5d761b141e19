/*
 * Maps target names to TargetInfo entries and resolves names, falling back to an optional default
 * target. The default's name is given at construction, and the default is set only when a handler
 * with exactly that name is registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft;

namespace Dralevio.Framework.Net.Messaging.Targets
{
    public sealed class TargetRegistry : ITargetRegistry
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mDefaultTargetName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TargetInfo mDefaultTarget;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, TargetInfo> mHandlers = new Dictionary<string, TargetInfo>(20);

        public TargetRegistry()
        {
        }

        public TargetRegistry(string defaultTargetName)
        {
            mDefaultTargetName = defaultTargetName;
        }

        /// <summary>
        /// When a default is set and is the only entry, it is returned for any name. Otherwise an
        /// exact name match wins, and a miss falls back to the default. With handlers "a" and "b"
        /// and default "b", asking for "c" yields "b"; with no default it returns false.
        /// </summary>
        public bool TryGet(string targetName, out TargetInfo info)
        {
            Requires.NotNullOrEmpty(targetName, nameof(targetName));

            info = null;

            if (mDefaultTarget != null && mHandlers.Count == 1)
            {
                info = mDefaultTarget;
            }
            else
            {
                if (!mHandlers.TryGetValue(targetName, out info) && mDefaultTarget != null)
                {
                    info = mDefaultTarget;
                }
            }

            return info != null;
        }

        public void Register(
            ITarget handler, 
            Func<object, string> serializer, 
            Func<MessageContent, object> deserializer, 
            int maxConcurrency)
        {
            TargetInfo info = new TargetInfo(handler, serializer, deserializer, maxConcurrency);
            // Dictionary.Add throws if a handler with the same Target name is already registered.
            mHandlers.Add(handler.Target, info);
            if (!String.IsNullOrEmpty(mDefaultTargetName) && handler.Target == mDefaultTargetName)
            {
                mDefaultTarget = info;
            }
        }
    }
}
