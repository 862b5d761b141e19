/*
 * Dispatches incoming JSON-RPC requests by method name to processor factories registered with Add.
 * HandleAsync creates a "jsonrpc" logger and hands off to HandleAsyncImpl. That method looks up
 * the factory for request.Method, builds a processor for the security and message context, and
 * awaits its Process call with the request's Params. Each outcome becomes a Response carrying the
 * request's Id, with exceptions mapped to JsonRpcError values rather than propagating.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Messaging.Targets;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.JsonRpc
{
    public class JsonRpcTarget : ITarget<ISecurityContext, MessageContext, Request, Response>
    {
        public const string TargetName = "jsonRpc";
        /// <summary>
        /// Maps method names to factories, so a fresh processor is created for every request.
        /// Lookups use the default string comparer, so they are case-sensitive.
        /// </summary>
        private Dictionary<string, Func<ISecurityContext, MessageContext, RpcProcessorBase>> callers;
        private readonly ITextSerializer serializer;

        public JsonRpcTarget(ITextSerializer serializer)
        {
            Requires.NotNull(serializer, nameof(serializer));

            this.callers = new Dictionary<string, Func<ISecurityContext, MessageContext, RpcProcessorBase>>(20);
            this.serializer = serializer;
        }

        public static Func<object, string> CreateSerializer(ITextSerializer serializer) => output => serializer.Serialize(output);

        public static Func<MessageContent, Request> CreateDeserializer(ITextSerializer serializer) => content => serializer.Deserialize<Request>(content.Body);

        #region ITarget<ISecurityContext,MessageContext,Request,Response> Implementation
        public string Target => TargetName;

        public Task<Response> HandleAsync(ISecurityContext context, MessageContext messageContext, Request jsonRequest, CancellationToken token)
        {
            Requires.NotNull(context, nameof(context));

            return HandleAsyncImpl(context.LogFactory.Create("jsonrpc"), context, messageContext, jsonRequest);
        }
        #endregion

        public void Add(string commandName, Func<ISecurityContext, MessageContext, RpcProcessorBase> creator)
        {
            Requires.NotNull(creator, nameof(creator));
            Requires.NotNullOrEmpty(commandName, nameof(commandName));

            // Dictionary.Add throws ArgumentException when the name is already registered, so call
            // Remove first to replace a creator.
            this.callers.Add(commandName, creator);
        }

        public bool Remove(string commandName)
        {
            Requires.NotNullOrEmpty(commandName, nameof(commandName));

            return this.callers.Remove(commandName);
        }

        /// <summary>
        /// Returns null both for a missing method name and for an unregistered one, and
        /// HandleAsyncImpl answers either with MethodNotFound.
        /// </summary>
        private Func<ISecurityContext, MessageContext, RpcProcessorBase> GetCreator(Request request)
        {
            if (request.Method == null)
            {
                return null;
            }

            this.callers.TryGetValue(request.Method, out var creator);
            return creator;
        }

        private static Response CreateResponse<T>(int id, JsonRpcError error) where T : ResponseResult
        {
            Requires.NotNull(error, nameof(error));

            return new Response<T> { Error = error, Id = id };
        }

        private static Response CreateResponse<T>(int id, T value) where T : ResponseResult
        {
            Requires.NotNull(value, nameof(value));

            return new Response<T> { Result = value, Id = id };
        }

        private async Task<Response> HandleAsyncImpl(ILogger log, ISecurityContext context, MessageContext messageContext, Request jsonRequest)
        {
            log.Debug("JSON RPC {0}", jsonRequest.Method);

            var creator = GetCreator(jsonRequest);

            if (creator == null)
            {
                // For an unknown method the error message is the requested name: a call to "ping"
                // with nothing registered yields MethodNotFound with message "ping".
                return CreateResponse<ResponseResult>(jsonRequest.Id, new JsonRpcError(ErrorType.MethodNotFound, jsonRequest.Method));
            }

            try
            {
                var value = await creator(context, messageContext)
                            .Process(this.serializer, jsonRequest.Params)
                            .ConfigureAwait(false);

                // Contract.Assert is only compiled in under the DEBUG or CONTRACTS_FULL symbol.
                // Otherwise a null result makes CreateResponse throw ArgumentNullException, which
                // the ArgumentException handler reports as InvalidParams.
                Contract.Assert(value != null);

                return CreateResponse(jsonRequest.Id, value);
            }
            catch (ArgumentException ex)
            {
                // Argument failures, including the parameter-type check in
                // RpcProcessorBase.Process, are reported as InvalidParams with the exception's
                // message.
                log.Debug(ex, "JSON RPC {0} failed: {1}", jsonRequest.Method, ex.Message);
                return CreateResponse<ResponseResult>(jsonRequest.Id, new JsonRpcError(ErrorType.InvalidParams, ex.Message));
            }
            catch (JsonRpcException ex)
            {
                log.Debug(ex, "JSON RPC {0} failed: {1}", jsonRequest.Method, ex.Message);
                // Keeps the code, message and data chosen by the thrower, for example
                // MethodNotFound when no tagged method takes that many parameters.
                return CreateResponse<ResponseResult>(jsonRequest.Id, ex.Error);
            }
            catch (Exception ex)
            {
                // The inner message is appended, so an outer "A" wrapping "B" yields "A --> B".
                string message = ex.Message;
                if (ex.InnerException != null)
                {
                    message += $" --> {ex.InnerException.Message}";
                }

                log.Debug(ex, "JSON RPC {0} failed: {1}", jsonRequest.Method, message);

                // Reflection wraps exceptions thrown by the invoked method in
                // TargetInvocationException. A JsonRpcException nested one level deep therefore
                // still yields its own error, while deeper nesting falls through to InternalError.
                if (ex.InnerException is JsonRpcException jsonRpcException)
                {
                    return CreateResponse<ResponseResult>(jsonRequest.Id, jsonRpcException.Error);
                }

                return CreateResponse<ResponseResult>(jsonRequest.Id, new JsonRpcError(ErrorType.InternalError, message));
            }
        }
    }
}
