/*
 * Converts an object graph into a Json.NET token tree. From returns null for null input and sends
 * arrays to ConvertFromArray, which recurses per element. Other objects become either a reference
 * object tagged with "$"-prefixed keys, when RPCTypeInfoDatabase knows their type, or a plain
 * serializer result. The isClientCall flag passes through every recursive call and decides which
 * identifier keys an RPC instance carries.
 */
using System;
using JsonRPC.Proxies;
using JsonRPC.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
	internal static class ObjectToJson
	{
		public static JToken From(object data, JsonSerializer serializer, bool isClientCall = false)
		{
			if (data == null)
			{
				return null;
			}

			var type = data.GetType();

			if (type.IsArray)
			{
				return ConvertFromArray(data, serializer, isClientCall);
			}
			return ConvertFromObject(data, type, serializer, isClientCall);
		}

		private static JToken ConvertFromArray(object data, JsonSerializer serializer, bool isClientCall = false)
		{
			var array = new JArray();

			// Each element goes back through From, so RPC instances and nested arrays inside an
			// array get the same handling as top-level values.
			foreach (var item in (Array)data)
			{
				array.Add(From(item, serializer, isClientCall));
			}

			return array;
		}

		private static JToken ConvertFromObject(object data, Type type, JsonSerializer serializer,
			bool isClientCall = false)
		{
			JToken jsonObject;
			var typeInfo = RPCTypeInfoDatabase.Get(type);

			if (typeInfo != null)
			{
				// With no current message handler this is null, so no prefetch happens. Only a
				// true result, meaning a newly recorded use of the instance, adds cached data to
				// the message.
				var markingResult = ClientConnection.CurrentMessageHandler?.MarkRpcInstanceUsage(data, ClientConnection.Current);

				jsonObject = new JObject();

				if (!isClientCall)
				{
					((JObject)jsonObject)["$uniqueIdentifier"] = typeInfo.GetInstanceId(data);

					// prefetch the marked data
					var isNewMarkUsage = markingResult == true;
					if (isNewMarkUsage)
					{
						var prefetchedData = typeInfo.FetchCachableData(data, true);
						if (prefetchedData != null && prefetchedData.Length > 0)
						{
							((JObject)jsonObject)["$prefetchedCacheData"] = From(prefetchedData, serializer, isClientCall);
						}
					}
				}

				if (data is IRPCProxy proxy)
				{
					((JObject)jsonObject)["$serverAddress"] = proxy.ServerAddress;
					((JObject)jsonObject)["$serverInstanceId"] = proxy.InstanceId;

					if (isClientCall)
					{
						((JObject)jsonObject)["$uniqueIdentifier"] = proxy.InstanceId;
					}
				}
			}
			else
			{
				jsonObject = JToken.FromObject(data, serializer);
			}

			// Tagging happens after either branch. RPC types get their type name, exceptions get
			// "RPCError", and raw-registered types get a version-free assembly-qualified name.
			if (typeInfo != null)
			{
				// explicitly state the type that has created this raw object
				(jsonObject as JObject)["$rpcType"] = typeInfo.TypeName;
			}
			else if (data is Exception) // exceptions are special...
			{
				(jsonObject as JObject)["$rpcType"] = "RPCError";
			}
			else if (RPCTypeInfoDatabase.GetRaw(type) != null)
			{
				(jsonObject as JObject)["$rawType"] = GetAssemblyQualifiedNameWithoutVersion(type);
			}

			return jsonObject;
		}

		private static string GetAssemblyQualifiedNameWithoutVersion(Type type)
		{
			var aqn = type.AssemblyQualifiedName;
			var versionIndex = aqn.IndexOf(", Version=", StringComparison.Ordinal);
			if (versionIndex >= 0)
			{
				aqn = aqn.Substring(0, versionIndex);
			}
			return aqn;
		}
	}
}
