/*
 * Sets up NLog console output and builds loggers named after the calling class. Console output
 * uses two targets: one for levels from the chosen minimum up to Info, and one for Warn, Error and
 * Fatal with a stack trace; each is added only if no target with its name exists.
 * GetCurrentClassLogger finds the calling class by walking the stack, then strips leading
 * namespace segments from its full name.
 */
using Microsoft;
using NLog.Config;

namespace Dralevio.Framework.Diagnostic
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using global::NLog;
    using global::NLog.Targets;

    public class NLogHelper
    {
        public static void ConfigureConsoleLogging(LogLevel level)
        {
            var configuration = global::NLog.LogManager.Configuration;
            if (configuration == null)
            {
                global::NLog.LogManager.Configuration = configuration = new LoggingConfiguration();
            }

            if (configuration.FindTargetByName("console") == null)
            {
                var consoleTarget = new ColoredConsoleTarget {Layout = "${message}"};
                configuration.AddTarget("console", consoleTarget);
                // The rule enables the given level and everything above it; after the top three
                // are disabled, a minimum of Debug leaves only Debug and Info here, and a minimum
                // of Warn leaves nothing.
                var traceConsoleRule = new LoggingRule("*", level, consoleTarget);

                traceConsoleRule.DisableLoggingForLevel(LogLevel.Warn);
                traceConsoleRule.DisableLoggingForLevel(LogLevel.Error);
                traceConsoleRule.DisableLoggingForLevel(LogLevel.Fatal);

                configuration.LoggingRules.Add(traceConsoleRule);
            }

            if (configuration.FindTargetByName("consoleError") == null)
            {
                var consoleTarget = new ColoredConsoleTarget { Layout = "${stacktrace} ${message}"};
                configuration.AddTarget("consoleError", consoleTarget);
                // Starting from Off enables no level, so after the three calls below Warn, Error
                // and Fatal reach this target whatever minimum was chosen.
                var traceConsoleRule = new LoggingRule("*", LogLevel.Off, consoleTarget);

                traceConsoleRule.EnableLoggingForLevel(LogLevel.Warn);
                traceConsoleRule.EnableLoggingForLevel(LogLevel.Error);
                traceConsoleRule.EnableLoggingForLevel(LogLevel.Fatal);

                configuration.LoggingRules.Add(traceConsoleRule);
            }

            global::NLog.LogManager.ReconfigExistingLoggers();
        }

        internal static ILogger GetCurrentClassLogger(int skipAmount)
        {
            // Frames 0 to 2 are GetClassFullName, this method and
            // LogManager.GetCurrentClassLogger, so frame 3 is the caller of that method when no
            // frame is inlined; skipAmount counts namespace segments, not frames.
            var className = GetClassFullName(3);
            var dotIndex = 0;
            // Each pass finds the next dot: for A.B.C.Client with skipAmount 3 the dots are at 1,
            // 3 and 5, leaving Client; for A.B the second search returns -1 and the full name is
            // kept.
            for (var index = 0; index < skipAmount && dotIndex != -1 && dotIndex + 1 < className.Length; ++index)
            {
                dotIndex = className.IndexOf('.', dotIndex + 1);
            }

            if (dotIndex != -1)
            {
                className = className.Substring(dotIndex + 1);
            }

            return new NLogLogger(global::NLog.LogManager.GetLogger(className), null);
        }

        private static string GetClassFullName(int skipFrames)
        {
            string className;
            Type type;

            do
            {
                var method = new StackFrame(skipFrames, false).GetMethod();
                type = method.DeclaringType;

                if (type == null)
                {
                    className = method.Name;
                    return className;
                }

                // Frames from mscorlib.dll are stepped over, so the name comes from the first
                // calling frame outside the core library; a frame with no declaring type yields
                // its method name instead.
                skipFrames++;
                className = type.FullName;
            }
            while (type.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));

            return className;
        }
    }
}
