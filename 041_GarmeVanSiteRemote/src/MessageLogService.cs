/*
 * Sends one client log entry to the remote host as an HTTP POST with a JSON body, built from the
 * gRPC-generated AddClientLogMessageRequest and ClientLogMessage types. The base class, built from
 * the port resolver, supplies the host URL, HttpClient, serializer options and
 * ExecuteFunctionAsync wrapper.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using GarmeVan.Remote.Client.Grpc.LogMessages;

namespace GarmeVan.SiteRemote
{
    public sealed class MessageLogService : HttpServiceClientBase, IMessageLogService
    {
        public MessageLogService(IRemoteClientPortResolver resolver) : base(resolver)
        {
        }

        public Task WriteAsync(DateTime time, short type, LogLevel level, string facility, string text, IDictionary<string, string> parameters = null)
        {
            var request = new AddClientLogMessageRequest
            {
                Message = new ClientLogMessage
                {
                    Created = time.ToTimestamp(),
                    Type = type,
                    Level = (Remote.Client.Grpc.LogMessages.LogLevel)level,
                    Facility = facility,
                    Text = text
                }
            };

            // Parameters are optional; when given, every entry is copied into the message's map.
            if (parameters != null)
                request.Message.Parameters.Add(parameters);

            var methodUrl = new Uri(BaseHostUrl, ApiRoutes.cj(1162368988));
            // The POST is passed as a lambda so ExecuteFunctionAsync decides how it runs and what
            // the returned task reports.
            return ExecuteFunctionAsync(() => HttpClient.PostAsJsonAsync(methodUrl, request, JsonSerializerOptions));
        }
    }
}
