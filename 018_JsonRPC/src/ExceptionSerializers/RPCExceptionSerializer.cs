using System;
using JsonRPC.Messages.Client;

namespace JsonRPC.ExceptionSerializers
{
    /// <summary>
    /// Settings of the exception serialization.
    /// </summary>
    public static class RPCExceptionSerializer
    {
        /// <summary>
        /// Gets or sets a value indicating whether stack traces are left out of serialized exceptions.
        /// </summary>
        public static bool RedactInternalStackTraces { get; set; }
    }

    /// <summary>
    /// Fills an <see cref="Error"/> from an exception.
    /// </summary>
    public class RPCExceptionSerializerManager
    {
        public static RPCExceptionSerializerManager Default { get; } = new RPCExceptionSerializerManager();

        public void Serialize(Error error, Exception exception)
        {
            error.Message = exception.Message;
            error.Data = ToSerialized(exception);
        }

        private static SerializedRPCException ToSerialized(Exception exception)
        {
            if (exception == null)
                return null;

            var type = exception.GetType().AssemblyQualifiedName;
            var versionIndex = type.IndexOf(", Version=", StringComparison.Ordinal);

            return new SerializedRPCException
            {
                Type = versionIndex >= 0 ? type.Substring(0, versionIndex) : type,
                Message = exception.Message,
                StackTrace = RPCExceptionSerializer.RedactInternalStackTraces ? null : exception.StackTrace,
                InnerException = ToSerialized(exception.InnerException),
            };
        }
    }
}
