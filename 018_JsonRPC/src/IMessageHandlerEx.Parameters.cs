using System;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    public static partial class IMessageHandlerEx
    {
        private static object HandleNormalParameterType(JsonSerializer serializer, ParameterInfo parameterInfo, JToken source)
        {
            var parameterType = parameterInfo.ParameterType;

            if (source == null || source.Type == JTokenType.Null || source.Type == JTokenType.Undefined)
                return parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null;

            if (source is JObject reference && reference[WellKnownConstants.UniqueIdentifierFieldName] != null)
            {
                var instance = ClientConnection.CurrentMessageHandler?.FindRegisteredInstance(
                    reference.Value<string>(WellKnownConstants.UniqueIdentifierFieldName));

                if (parameterType == typeof(CancellationToken))
                    return (instance as IRPCCancellationTokenSource)?.Token ?? CancellationToken.None;

                return instance;
            }

            return source.ToObject(parameterType, serializer);
        }
    }
}
