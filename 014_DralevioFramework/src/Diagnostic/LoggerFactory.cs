/*
 * Creates ILogger wrappers around NLog loggers and passes the factory's properties dictionary to
 * each wrapper; Default passes null.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft;
using NLog;

namespace Dralevio.Framework.Diagnostic
{
    using System;
    using System.Diagnostics;

    public struct LoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// Static, so every factory instance shares one cache, guarded by a lock on the dictionary
        /// itself; weak references let unreferenced NLog loggers be collected, after which the next
        /// Create for that name fetches a fresh one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<string, WeakReference<Logger>> Reference = new Dictionary<string, WeakReference<Logger>>();

        public static readonly LoggerFactory Default = new LoggerFactory();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary _properties;

        public LoggerFactory(IDictionary props = null)
        {
            _properties = props;
        }

        public ILogger Create(string name)
        {
            Requires.NotNullOrEmpty(name, nameof(name));

            Logger logger;
            lock (Reference)
            {
                if (!Reference.TryGetValue(name, out var wref)
                    || !wref.TryGetTarget(out logger))
                {
                    // create new logger
                    logger = NLog.LogManager.GetLogger(name);
                    Reference[name] = new WeakReference<Logger>(logger);
                }
            }

            // A new wrapper is built on every call, even when the NLog logger came from the cache.
            return new NLogLogger(logger, _properties);
        }
    }
}
