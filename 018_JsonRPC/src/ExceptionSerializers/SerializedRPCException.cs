using System;
using JsonRPC.Converters;
using JsonRPC.Messages.Client;

namespace JsonRPC.ExceptionSerializers
{
    /// <summary>
    /// The wire form of an exception thrown on the remote side: its type, message and stack trace.
    /// </summary>
    public class SerializedRPCException
    {
        public string Type;
        public string Message;
        public string StackTrace;
        public SerializedRPCException InnerException;

        /// <summary>
        /// Rebuilds the remote exception; a type unknown here becomes an <see cref="Exceptions.InternalErrorRPCException"/>.
        /// </summary>
        public Exception ToException()
        {
            var type = Type == null ? null : System.Type.GetType(Type, false);
            Exception exception = null;

            if (type != null && typeof(Exception).IsAssignableFrom(type))
            {
                try
                {
                    exception = (Exception)Activator.CreateInstance(type);
                }
                catch
                {
                    try
                    {
                        exception = (Exception)Activator.CreateInstance(type, Message);
                    }
                    catch
                    {
                    }
                }
            }

            if (exception == null)
                return new Exceptions.InternalErrorRPCException(new Error(Error.ErrorCode.InternalError, Message)) ;

            ExceptionUtilities.SetMessage(exception, Message);

            if (StackTrace != null)
                ExceptionUtilities.SetStackTrace(exception, StackTrace);

            if (InnerException != null)
                ExceptionUtilities.SetInnerException(exception, InnerException.ToException());

            return exception;
        }
    }
}
