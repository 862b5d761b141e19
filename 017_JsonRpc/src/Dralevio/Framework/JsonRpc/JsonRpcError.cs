/*
 * Describes a JSON-RPC error as a code, a message and optional data, with a static table supplying
 * a default message for each listed error code. Constructors that take no message look the code up
 * in that table; the others use the message given. Every property is settable, so the
 * parameterless constructor leaves an empty error to be filled in afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Framework.JsonRpc
{
	public class JsonRpcError
	{
		/// <summary>
		/// Shared by all instances and only read after static initialization.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		static Dictionary<ErrorType, string> messages = new Dictionary<ErrorType, string>
		{
			{ ErrorType.ParseError     , StringPool.GetString(1697693053) },
			{ ErrorType.InvalidAddress , StringPool.GetString(1697693071) },
			{ ErrorType.InvalidRequest , StringPool.GetString(1697693100) },
			{ ErrorType.MethodNotFound , StringPool.GetString(1697693106) },
			{ ErrorType.InvalidParams  , StringPool.GetString(1697693147) },
			{ ErrorType.InternalError  , StringPool.GetString(1697693154) },
			{ ErrorType.MachineNotAuthenticated, StringPool.GetString(1697692681) },
			{ ErrorType.ExceededFileSize, StringPool.GetString(1697692713) },
			{ ErrorType.UserNotAuthenticated, StringPool.GetString(1697692720) },
			{ ErrorType.NotAuthorized, StringPool.GetString(1697692767) },
			{ ErrorType.ItemNotFound, StringPool.GetString(1697692770) },
			{ ErrorType.InsufficientRights, StringPool.GetString(1697692809) },
			{ ErrorType.LicenseDoesNotCoverClientType, StringPool.GetString(1697692847) },
			{ ErrorType.TeamDoesNotHaveEnoughLicenses, StringPool.GetString(1697692907) },
			{ ErrorType.ExistsAlreadyAndRequiresMachineReplacement, StringPool.GetString(1697693476) },
			{ ErrorType.MachineNotServiced, StringPool.GetString(1697693528) },
			{ ErrorType.MultipleDevicesWithNameExist, StringPool.GetString(1697693578) },
			{ ErrorType.ExistsInRecycleBin, StringPool.GetString(1697693625) }
		};

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ErrorType code;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string message;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		object data;

		public JsonRpcError()
		{
		}

		public JsonRpcError(ErrorType code)
		{
			Code = code;
			// The dictionary indexer throws KeyNotFoundException for a code missing from the
			// table.
			Message = messages[code];
		}

		public JsonRpcError(ErrorType code, string message)
		{
			Code = code;
			Message = message;
		}

		public JsonRpcError(ErrorType code, object data)
		{
			Code = code;
			// Same lookup as the code-only constructor, so an unlisted code throws here too.
			Message = messages[code];
			Data = data;
		}

		public JsonRpcError(ErrorType code, string message, object data)
		{
			Code = code;
			Message = message;
			Data = data;
		}

		public ErrorType Code { get => code; set => code = value; }

		public string Message { get => message; set => message = value; }

		public object Data { get => data; set => data = value; }

		public override string ToString()
		{
			// Formats Code and Message through a pooled format string; Data is left out.
			return string.Format(StringPool.GetString(1697693676), Code, Message);
		}
	}
}
