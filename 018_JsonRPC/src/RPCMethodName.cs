using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
	/// <summary>
	/// Metadata class for invoked methods. Allows calling methods in an async way.
	/// </summary>
	public class RPCMethodCallMetaData
	{
		/// <summary>
		/// If <see langword="true"/> the call is executed in an async manner.
		/// </summary>
		[JsonProperty("async")]
		public bool Async { get; set; }

		internal static readonly RPCMethodCallMetaData Empty = new RPCMethodCallMetaData();
	}

	/// <summary>
	/// Wraps the method name during processing
	/// </summary>
	public class RPCMethodName : IRPCMethodName
	{
		/// <summary>
		/// Creates a new instance of the <see cref="RPCMethodName" />
		/// </summary>
		/// <param name="method"></param>
		public RPCMethodName(string method)
		{
			Raw = method;
			method = ExtractMethodMetaData(method, out var meta);
			MetaData = meta;
			Type = GetMethodType(method);
			InstanceId = GetInstanceId(method);
			MemberName = GetMemberName(method);
			RawWithoutTypeSpecific = HasInstanceId ? InstanceId + "." + MemberName : MemberName;
		}

		/// <summary>
		/// Determines if this is a non static call
		/// </summary>
		public bool HasInstanceId => InstanceId != null;

		/// <summary>
		/// The passed raw method call
		/// </summary>
		public string Raw { get; }

		/// <summary>
		/// The raw value but without any type specific behavior suffix like .__get etc.
		/// </summary>
		public string RawWithoutTypeSpecific { get; }

		/// <summary>
		/// The id of the instance on which the method is called
		/// </summary>
		public string InstanceId { get; }

		/// <summary>
		/// The method's name
		/// </summary>
		public string MemberName { get; }

		/// <summary>
		/// Meta data of called method which will be selectively processed by the framework.
		/// </summary>
		public RPCMethodCallMetaData MetaData { get; }

		/// <summary>
		/// Determines the method's type, e.g. RegisterEvent, UnregisterEvent, Getter, Setter
		/// </summary>
		public RPCMethodType Type { get; }

		private static string GetInstanceId(string method)
		{
			method = RemoveMethodType(method, out _);

			int pos = method.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);
			if (pos <= 0)
			{
				return null;
			}

			return method.Substring(0, pos);
		}

		private static string GetMemberName(string method)
		{
			method = RemoveMethodType(method, out _);

			int pos = method.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);
			method = method.Substring(pos + 1);

			return method;
		}

		private static string RemoveMethodType(string method, out RPCMethodType methodType)
		{
			methodType = GetMethodType(method);
			if (methodType == RPCMethodType.Normal)
			{
				return method;
			}

			int pos = method.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);
			method = method.Substring(0, pos);
			return method;
		}

		private static string ExtractMethodMetaData(string method, out RPCMethodCallMetaData meta)
		{
			meta = RPCMethodCallMetaData.Empty;

			const string MetaDataBoundStart = "({";

			var metaBoundStart = method.IndexOf(MetaDataBoundStart, StringComparison.InvariantCultureIgnoreCase);
			if (metaBoundStart == -1)
			{
				return method;
			}

			var metaRaw = JObject.Parse(method.Substring(metaBoundStart + 1, method.Length - metaBoundStart - 2));
			meta = metaRaw.ToObject<RPCMethodCallMetaData>();

			return method.Substring(0, metaBoundStart);
		}

		private static RPCMethodType GetMethodType(string method)
		{
			switch (method)
			{
				case ".__registerCallback":
					return RPCMethodType.RegisterCallback;

				case ".__unregisterCallback":
					return RPCMethodType.UnregisterCallback;
			}

			if (method.EndsWith(".__registerCallback"))
			{
				return RPCMethodType.RegisterEvent;
			}

			if (method.EndsWith(".__unregisterCallback"))
			{
				return RPCMethodType.UnregisterEvent;
			}

			if (method.EndsWith(".__get"))
			{
				return RPCMethodType.Getter;
			}

			if (method.EndsWith(".__set"))
			{
				return RPCMethodType.Setter;
			}

			return RPCMethodType.Normal;
		}
	}
}
