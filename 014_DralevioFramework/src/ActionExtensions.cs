/*
 * Extension methods that run an Action with zero, one or two arguments as a best-effort call. A
 * null delegate does nothing, and any exception it throws is caught and handed to the optional
 * logger as a warning instead of reaching the caller.
 */
using System;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework {
    public static class ActionExtensions {
        public static void SafeInvoke(this Action action, ILogger logger = null) {
            if (action == null) {
                return;
            }

            try {
                action();
            }
            catch (Exception ex) {
                // With no logger the exception is dropped silently, so the caller cannot tell that
                // the handler failed.
                logger?.Warn(ex, "Executing the action handler resulted in an exception: {0}", ex.Message);
            }
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg1, ILogger logger = null) {
            if (action == null) {
                return;
            }

            try {
                action(arg1);
            }
            catch (Exception ex) {
                logger?.Warn(ex, "Executing the action handler resulted in an exception: {0}", ex.Message);
            }
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2, ILogger logger = null) {
            if (action == null) {
                return;
            }

            try {
                action(arg1, arg2);
            }
            catch (Exception ex) {
                logger?.Warn(ex, "Executing the action handler resulted in an exception: {0}", ex.Message);
            }
        }
    }
}
