/*
 * Each public method reports one application lifecycle event to a remote HTTP host. Every method
 * follows the same path: it builds an endpoint URI relative to the base class's BaseHostUrl, fills
 * a request message naming the application, and sends it as a JSON PUT through the shared
 * HttpClient. The send is wrapped in a delegate passed to the base class's ExecuteFunctionAsync,
 * whose task is returned to the caller without being awaited here.
 */
namespace GarmeVan.SiteRemote
{
    using System;
    using System.Net.Http.Json;
    using System.Threading.Tasks;
    using Google.Protobuf.WellKnownTypes;
    using GarmeVan.Remote.Client.Grpc.ApplicaionTracking;

    public sealed class AppTrackerService : HttpServiceClientBase, IAppTrackerService
    {
        public AppTrackerService(IRemoteClientPortResolver resolver) : base(resolver)
        {
        }

        public Task NotifyClosedAsync(string appName)
        {
            var methodUrl = new Uri(this.BaseHostUrl, "Apps/NotifyClosed");
            var request = new NotifyClosedRequest { Application = new Applicaion { Name = appName } };
            // The PUT happens only when ExecuteFunctionAsync invokes the lambda.
            return HttpServiceClientBase.ExecuteFunctionAsync(() => base.HttpClient.PutAsJsonAsync(methodUrl, request, this.JsonSerializerOptions));
        }

        public Task NotifyCrashedAsync(string appName, DateTime crashTimeUtc)
        {
            var methodUrl = new Uri(this.BaseHostUrl, "Apps/NotifyCrashed");
            // Protobuf's ToTimestamp throws ArgumentException unless crashTimeUtc has
            // DateTimeKind.Utc, so local or unspecified times fail before any request is sent.
            var request = new NotifyCrashedRequest { Application = new Applicaion { Name = appName }, CrashTime = crashTimeUtc.ToTimestamp() };
            return HttpServiceClientBase.ExecuteFunctionAsync(() => base.HttpClient.PutAsJsonAsync(methodUrl, request, this.JsonSerializerOptions));
        }

        public Task NotifyEventAsync(string appName, ActivityEvent systemActivityEvent)
        {
            var methodUrl = new Uri(this.BaseHostUrl, "Apps/NotifyEvent");
            // The event goes out as its string form rather than as a typed value.
            var request = new NotifyEventRequest { Application = new Applicaion { Name = appName }, Event = systemActivityEvent.ToString() };
            return HttpServiceClientBase.ExecuteFunctionAsync(() => base.HttpClient.PutAsJsonAsync(methodUrl, request, this.JsonSerializerOptions));
        }

        public Task NotifyIdleAsync(string appName, int delayInSeconds)
        {
            var methodUrl = new Uri(this.BaseHostUrl, "Apps/NotifyIdle");
            // The delay is passed through unchecked, so zero or negative values reach the host as
            // given.
            var request = new NotifyIdleRequest { Application = new Applicaion { Name = appName }, DelayInSeconds = delayInSeconds };
            return HttpServiceClientBase.ExecuteFunctionAsync(() => base.HttpClient.PutAsJsonAsync(methodUrl, request, this.JsonSerializerOptions));
        }

        public Task NotifyIdleResumedAsync(string appName)
        {
            var methodUrl = new Uri(this.BaseHostUrl, "Apps/NotifyIdleResumed");
            var request = new NotifyIdleResumedRequest { Application = new Applicaion { Name = appName } };
            return HttpServiceClientBase.ExecuteFunctionAsync(() => base.HttpClient.PutAsJsonAsync(methodUrl, request, this.JsonSerializerOptions));
        }

        public Task NotifyStartedAsync(string appName)
        {
            var methodUrl = new Uri(this.BaseHostUrl, "Apps/NotifyStarted");
            var request = new NotifyStartedRequest { Application = new Applicaion { Name = appName } };
            return HttpServiceClientBase.ExecuteFunctionAsync(() => base.HttpClient.PutAsJsonAsync(methodUrl, request, this.JsonSerializerOptions));
        }
    }
}
