/*
 * Builds log entries through an immutable fluent context. Facility, Type, Argument, Arguments and
 * the level properties each return a new LogContext with one part changed and the rest carried
 * over, so a shared context is never altered. Log turns the message parts and the arguments into
 * strings and passes them to ILogger.Log together with the level, facility and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using GarmeVan.Common.Contracts.Logger;
using JsonRPC;

namespace GarmeVan.Common
{
    public class LogContext : ILogContext
    {
        private readonly ILogger _logger;
        private readonly LogLevel _level;
        private readonly string _facility;
        private readonly LogType _type;

        /// <summary>
        /// Null when no arguments were ever given; otherwise a private shallow copy.
        /// </summary>
        private readonly Dictionary<string, object> _arguments;

        public LogContext(
            ILogger logger,
            string facility = "GarmeVan",
            LogLevel level = LogLevel.Info,
            LogType type = LogType.GarmeVanGeneric,
            Dictionary<string, object> arguments = null)
        {
            _logger = logger;
            _level = level;
            _facility = facility;
            _type = type;
            // Copying means later changes to the caller's dictionary do not reach this context.
            _arguments = SafeDataCopy(arguments);
        }

        public ILogContext Facility(string facility)
        {
            return new LogContext(_logger, facility, _level, _type, _arguments);
        }

        public ILogContext Type(LogType type)
        {
            return new LogContext(_logger, _facility, _level, type, _arguments);
        }

        public ILogContext Argument(string name, object value)
        {
            // A single pair is wrapped in a dictionary and merged through Arguments.
            var values = new Dictionary<string, object>();
            values[name] = value;
            return this.Arguments(values);
        }

        public ILogContext Arguments(Dictionary<string, object> values)
        {
            // createEmpty turns a null _arguments into an empty dictionary to merge into; later
            // keys win, so {a:1} merged with {a:2,b:3} gives {a:2,b:3}, and a null values throws.
            var copy = SafeDataCopy(_arguments, true);
            foreach (var item in values)
            {
                copy[item.Key] = item.Value;
            }
            return new LogContext(_logger, _facility, _level, _type, copy);
        }

        public ILogContext Verbose
        {
            get { return new LogContext(_logger, _facility, LogLevel.Verbose, _type, _arguments); }
        }

        public ILogContext Debug
        {
            get { return new LogContext(_logger, _facility, LogLevel.Debug, _type, _arguments); }
        }

        public ILogContext Info
        {
            get { return new LogContext(_logger, _facility, LogLevel.Info, _type, _arguments); }
        }

        public ILogContext Warn
        {
            get { return new LogContext(_logger, _facility, LogLevel.Warning, _type, _arguments); }
        }

        public ILogContext Error
        {
            get { return new LogContext(_logger, _facility, LogLevel.Error, _type, _arguments); }
        }

        public ILogContext ShouldNotHappen
        {
            get { return new LogContext(_logger, _facility, LogLevel.ShouldNotHappen, _type, _arguments); }
        }

        public ILogContext Fatal
        {
            // There is no separate fatal level; Fatal logs at ShouldNotHappen.
            get { return ShouldNotHappen; }
        }

        public void Log(params object[] args)
        {
            // With no arguments the logger receives null for them, because ToDataString passes
            // null through.
            _logger.Log(_level, ToDataString(args), _facility, _type, ToDataString(_arguments));
        }

        private static Dictionary<string, string> ToDataString(Dictionary<string, object> data)
        {
            return data?.Keys.ToDictionary(k => k, k => ToDataString(data[k]));
        }

        private static string ToDataString(object[] args)
        {
            var result = new StringBuilder();

            // Parts are joined by single spaces, so Log("a", 5, null) gives "a 5 null".
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0)
                    result.Append(" ");

                result.Append(ToDataString(args[i]));
            }

            return result.ToString();
        }

        private static string ToDataString(object value)
        {
            if (value == null)
                return "null";

            var str = value.ToString();
            // Object.ToString returns the type name, so a type without its own ToString is
            // serialized to JSON instead; a string or a number keeps its ToString text.
            if (value.GetType().ToString() == str)
                return JsonConvert.SerializeObject(value, JsonSerializerHelper.DefaultSerializerSettings);
            return str;
        }

        static Dictionary<string, object> SafeDataCopy(Dictionary<string, object> original, bool createEmpty = false)
        {
            if (original == null)
                return createEmpty ? new Dictionary<string, object>() : null;

            // The copy is shallow: both dictionaries share the same value objects.
            return original.Keys.ToDictionary(key => key, key => original[key]);
        }
    }
}
