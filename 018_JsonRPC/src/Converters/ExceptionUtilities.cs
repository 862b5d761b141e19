/*
 * Writes the message, stack trace string and inner exception directly into private fields of
 * System.Exception through reflection. This lets code fill those values on an existing exception
 * instance, whose matching properties have no setters.
 */
using System;
using System.Reflection;

namespace JsonRPC.Converters
{
    public static class ExceptionUtilities
    {
        /// <summary>
        /// Resolved once, when the class initializes; each lookup depends on the runtime's private
        /// field names for Exception.
        /// </summary>
        private static readonly FieldInfo messageFieldInfo =
            typeof(Exception).GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo stackTraceFieldInfo =
            typeof(Exception).GetField("_stackTraceString", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo innerExceptionFieldInfo =
            typeof(Exception).GetField("_innerException", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void SetStackTrace(Exception target, string stackTrace)
        {
            stackTraceFieldInfo.SetValue(target, stackTrace);
        }

        public static void SetInnerException(Exception target, Exception exception)
        {
            innerExceptionFieldInfo.SetValue(target, exception);
        }

        public static void SetMessage(Exception target, string message)
        {
            messageFieldInfo.SetValue(target, message);
        }
    }
}
