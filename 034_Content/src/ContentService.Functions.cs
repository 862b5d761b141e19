/*
 * Routes JSON-RPC style text requests to methods of a wrapped service object by reflection, and
 * reports screensaver state from a content endpoint. Invoke parses the request, splits its dotted
 * method name and passes the parts to InvokeMethod, which walks a property for each leading
 * segment and calls the final method with converted arguments. Failures become error responses
 * instead of escaping exceptions: a parse failure gives a response with no id, and any later
 * failure is logged and answered with an internal error code. ScreensaverService can only report
 * something other than false after InitContentService is called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Content;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

#pragma warning restore S101
/// <summary>
/// Implements a JSON-RPC handler.
/// </summary>
internal sealed class JsonRpcHandler<T> : IJsonRpc<T>
{
    private readonly T _service;
    private readonly JsonSerializer _jsonSerializer;
    private readonly JsonSerializerSettings _jsonSerializerSettings;
    private readonly ILogger _logger;

    public JsonRpcHandler(T service, JsonSerializer jsonSerializer, JsonSerializerSettings jsonSerializerSettings, ILogger logger)
    {
        _service = service;
        _jsonSerializer = jsonSerializer;
        _jsonSerializerSettings = jsonSerializerSettings;
        _logger = logger;
    }

    /// <summary>
    /// Each level uppercases only the first character of its segment. For example, "player.stop"
    /// reads property Player on the target and then calls Stop on that property's value.
    /// </summary>
    private JToken InvokeMethod(string[] aliasArray, object target, JToken[] arguments)
    {
        var targetType = target.GetType();

        if (aliasArray.Length > 1)
        {

            //recursion for dotted method names
            var innerTarget = targetType.GetProperty(char.ToUpperInvariant(aliasArray[0][0]) + aliasArray[0].Substring(1)).GetValue(target);

            return InvokeMethod(aliasArray.Skip(1).ToArray(), innerTarget, arguments);
        }
        else
        {
            var methodName = aliasArray[0];
            var method = targetType.GetMethod(char.ToUpperInvariant(methodName[0]) + methodName.Substring(1));

            // Arguments are matched to parameters by position and converted with the shared
            // serializer. Zip stops at the shorter list, and a missing params array counts as
            // empty.
            var methodArguments = method.GetParameters().Zip(arguments ?? new JToken[0],
                (parameterInfo, argument) => argument.ToObject(parameterInfo.ParameterType, _jsonSerializer)).ToArray();

            var result = method.Invoke(target, methodArguments);
            // A null result, which includes the result of a void method, leaves Result null in the
            // response.
            return result != null ? JToken.FromObject(result, _jsonSerializer) : null;
        }
    }


    /// <summary>
    /// Invokes the method.
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public string Invoke(string json)
    {
        RpcRequest jsonCallMessage;

        try
        {
            // Any deserialization failure, not only a syntax error, lands in the parse-error
            // branch below.
            jsonCallMessage = JsonConvert.DeserializeObject<RpcRequest>(json, _jsonSerializerSettings);
        }
        catch (Exception)
        {
            //Syntax error in json
            var jsonResponseMessage = new RpcResponse
            {
                Error = new RpcError
                {
                    Code = -32700,
                    Message = EmbeddedStrings.Lookup(-1726074376)
                }
            };

            return JsonConvert.SerializeObject(jsonResponseMessage, _jsonSerializerSettings);
        }
        try
        {
            var jsonResponseMessage = new RpcResponse();
            // The request id is copied before the call so the reply can be matched to its request.
            jsonResponseMessage.Id = jsonCallMessage.Id;
            jsonResponseMessage.Result = InvokeMethod(jsonCallMessage.Method.Split('.'), _service, jsonCallMessage.Params);
            return JsonConvert.SerializeObject(jsonResponseMessage, _jsonSerializerSettings);
        }
        catch (Exception exception)
        {
            _logger.Error(EmbeddedStrings.Lookup(-1726074386) + json, EmbeddedStrings.Lookup(-1726074829), LogType.General);
            // MethodInfo.Invoke wraps exceptions thrown by the called method in a
            // TargetInvocationException. When an inner exception is present, it carries the
            // service's own message and stack trace.
            var invocationException = exception.InnerException;
            if (invocationException != null)
            {
                _logger.Error(EmbeddedStrings.Lookup(-1726073323) + invocationException.Message + EmbeddedStrings.Lookup(-1726073289) + invocationException.StackTrace, EmbeddedStrings.Lookup(-1726074829), LogType.General);
            }
            else
            {
                _logger.Error(EmbeddedStrings.Lookup(-1726073323) + exception.Message + EmbeddedStrings.Lookup(-1726073289) + exception.StackTrace, EmbeddedStrings.Lookup(-1726074829), LogType.General);
            }
            // If the text deserialized to null, for example the literal null, reading Method threw
            // above and the id falls back to 0.
            var message = new RpcResponse
            {
                Id = jsonCallMessage != null ? jsonCallMessage.Id : 0,
                Error = new RpcError
                {
                    Code = -32603,
                    Message = EmbeddedStrings.Lookup(-1726073297)
                }
            };
            return JsonConvert.SerializeObject(message, _jsonSerializerSettings);
        }
    }

    private sealed class RpcError
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }

    private sealed class RpcResponse
    {
        public int Id { get; set; }

        public RpcError Error { get; set; }

        public JToken Result { get; set; }
    }

    private sealed class RpcRequest
    {
        public string Method { get; set; }

        public int Id { get; set; }

        public JToken[] Params { get; set; }
    }
}

#pragma warning restore S101


/// <summary>
/// Treats the screensaver as running exactly when the linked content endpoint reports that the user
/// is not active.
/// </summary>
sealed class ScreensaverService : IScreensaverService
{
    private ContentServiceEndpoint _contentService;

    public void InitContentService(ContentServiceEndpoint contentService)
    {
        _contentService = contentService;
    }   

    public bool IsScreenSaverRunning()
    {
        if (_contentService != null)
        {
            return !_contentService.IsUserActive;
        }
        // Until InitContentService supplies an endpoint, the screensaver is reported as not
        // running.
        return false;
    }
}
