using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Dralevio.Framework.WebServers
{
    // One route of the Router: method + path with "{x}" wildcard segments, which are handed to the handler as arguments.
    internal sealed class RouteHandler
    {
        private readonly string _method;
        private readonly string[] _segments;
        private readonly Func<HttpListenerContext, IEnumerable<string>, Task> _handler;

        public RouteHandler(string method, string path, Func<HttpListenerContext, IEnumerable<string>, Task> handler)
        {
            _method = method;
            _segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            _handler = handler;
        }

        private static bool IsWildcard(string segment) => segment.StartsWith("{", StringComparison.Ordinal) && segment.EndsWith("}", StringComparison.Ordinal);

        private static IEnumerable<string> UriSegments(Uri uri) => uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        public bool IsPotential(Uri uri)
        {
            var segments = UriSegments(uri).ToArray();
            return segments.Length == _segments.Length
                && segments.Zip(_segments, (segment, routeSegment) => IsWildcard(routeSegment) || string.Equals(segment, routeSegment, StringComparison.OrdinalIgnoreCase)).All(_ => _);
        }

        public bool IsMatch(string httpMethod) => string.Equals(_method, httpMethod, StringComparison.OrdinalIgnoreCase);

        public Task ActAsync(HttpListenerContext context)
        {
            var arguments = UriSegments(context.Request.Url).Zip(_segments, (segment, routeSegment) => new { segment, routeSegment }).Where(p => IsWildcard(p.routeSegment)).Select(p => Uri.UnescapeDataString(p.segment)).ToArray();
            return _handler(context, arguments);
        }
    }
}
