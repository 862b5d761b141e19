/*
 * Base for RPC processors. Process uses reflection to pick the first public method tagged
 * RpcCallableMethod whose parameter count matches the JSON array. It converts each element to that
 * parameter's type, invokes the method, awaits the returned task and reads its Result as the
 * ResponseResult. A missing match or failed conversion surfaces as JsonRpcException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.JsonRpc
{
    public abstract class RpcProcessorBase
    {
        protected readonly ILogger Log;
        protected readonly MessageContext messageContext;

        protected RpcProcessorBase(MessageContext messageContext, string logFacility = null)
        {
            // messageContext.Context must be set, since the logger is created from its log
            // factory.
            Requires.NotNull(messageContext.Context, nameof(messageContext.Context));

            this.messageContext = messageContext;
            this.Log = messageContext.Context.LogFactory.Create(logFacility ?? "jsonrpc");
        }

        public async Task<ResponseResult> Process(ITextSerializer serializer, object parameters)
        {
            // Only positional parameters are accepted. A named-parameter object or null fails here
            // with ArgumentException, which JsonRpcTarget reports as InvalidParams.
            Requires.Argument(parameters is JArray, nameof(parameters), "Invalid parameterse type");
            JArray parametersArray = (JArray)parameters;

            Stopwatch watch = Stopwatch.StartNew();

            Log.Trace("Processing Entry");

            // Methods are matched by parameter count alone. If overloads share a count, whichever
            // reflection returns first is invoked.
            var method = (from m in this.GetType().GetMethods()
                          where m.GetCustomAttributes(typeof(RpcCallableMethodAttribute), false).Any() &&
                               m.GetParameters().Length == parametersArray.Count
                          select m).FirstOrDefault();

            if (method == null)
            {
                throw new JsonRpcException(ErrorType.MethodNotFound);
            }

            var convertedParameters = ConvertParameters(serializer, parametersArray, method);

            if (Log.IsTraceEnabled)
            {
                var parms = string.Join(",", convertedParameters.Select(o => o == null ? string.Empty : o.ToString()));
                Log.Trace("Processing: {0}.{1}({2})", method.DeclaringType.Name, method.Name, parms);
            }

            // Tagged methods must return Task<T> with T a ResponseResult, or the casts here and
            // below fail.
            var task = (Task)method.Invoke(this, convertedParameters);
            await task.ConfigureAwait(false);

            // Reads Result through reflection, since the task's type argument is not known at this
            // point.
            ResponseResult value = (ResponseResult)task.GetType()
                                                       .GetProperty("Result", BindingFlags.Instance | BindingFlags.Public)
                                                       .GetValue(task);
            watch.Stop();
            // Calls slower than 1.2 seconds are logged at Info, and all others at Trace.
            if (watch.Elapsed > TimeSpan.FromMilliseconds(1200))
            {
                Log.Info("Processed: {0} - {1}", method.DeclaringType.Name, watch.Elapsed);
            }
            else
            {
                Log.Trace("Processed: {0} - {1}", method.DeclaringType.Name, watch.Elapsed);
            }
            return value;
        }

        private static object[] ConvertParameters(ITextSerializer serializer, JArray parameters, MethodInfo mi)
        {
            try
            {
                // Zip stops at the shorter sequence, but method selection has already made the two
                // counts equal.
                return
                    (from param in mi.GetParameters().Zip(parameters, (mp, value) => new { Parameter = mp, Value = value })
                     select ConvertParameter(serializer, param.Parameter, param.Value)).ToArray();
            }
            catch (JsonSerializationException)
            {
                throw new JsonRpcException(ErrorType.InvalidParams);
            }
            catch (JsonReaderException)
            {
                throw new JsonRpcException(ErrorType.InvalidParams);
            }
        }

        private static object ConvertParameter(ITextSerializer serializer, ParameterInfo parameter, object value)
        {
            // Round-trips each JSON value through text to reach the parameter's type. For example,
            // the token 5 is serialized as "5" and then read back as an int.
            return serializer.Deserialize(serializer.Serialize(value), parameter.ParameterType);
        }
    }
}
