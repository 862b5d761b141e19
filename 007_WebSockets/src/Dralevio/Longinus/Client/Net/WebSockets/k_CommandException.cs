using System;

namespace Dralevio.Longinus.Client.Net.WebSockets
{
   /// <summary>
   /// A command that failed on its way to the server or while its result was read.
   /// </summary>
   public class k_CommandException : k_ClientExceptionBase
   {
      public k_CommandException(string commandName, int errorCode, string message, bool isConnectionInvalid, Exception innerException)
         : base(message ?? string.Empty, innerException)
      {
         CommandName = commandName;
         ErrorCode = errorCode;
         IsConnectionInvalid = isConnectionInvalid;
      }

      public string CommandName { get; }

      public int ErrorCode { get; }

      public bool IsConnectionInvalid { get; private set; }

      public void InvalidateConnection()
      {
         IsConnectionInvalid = true;
      }
   }

   /// <summary>
   /// The server's target answered the command with an error.
   /// </summary>
   public class k_ServerCommandException : k_CommandException
   {
      public k_ServerCommandException(string targetName, int errorCode, string message, object errorData, bool isConnectionInvalid, Exception innerException)
         : base(targetName, errorCode, message, isConnectionInvalid, innerException)
      {
         ErrorData = errorData;
      }

      public object ErrorData { get; }
   }

   /// <summary>
   /// The command could not be carried out on this machine.
   /// </summary>
   public class k_ClientCommandException : k_CommandException
   {
      public k_ClientCommandException(string commandName, int errorCode, string message, bool isConnectionInvalid, Exception innerException)
         : base(commandName, errorCode, message, isConnectionInvalid, innerException)
      {
      }
   }
}
