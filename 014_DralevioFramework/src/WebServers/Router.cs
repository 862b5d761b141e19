/*
 * Maps HTTP requests received through HttpListener to registered handlers. The constructor reduces
 * listener prefixes to their lowercase path parts. Each AddHandler overload adapts a handler
 * taking zero to four string values into one delegate over the context and a value sequence, and
 * AddRoute stores that delegate once per prefix as a RouteHandler. HandleAsync picks candidate
 * routes by URL, runs the first one whose HTTP method matches, and answers 405 or 500 itself when
 * no method matches or the handler throws. Registration order decides which route wins.
 */
using Dralevio.Framework.Diagnostic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dralevio.Framework.Net;


namespace Dralevio.Framework.WebServers
{
    public class Router: IRouter
    {
        #region Private Fields

        /// <summary>
        /// One logger shared by all router instances.
        /// </summary>
        private static readonly ILogger _logger = LoggerFactory.Default.Create(nameof(Router));
        /// <summary>
        /// Holds one entry per prefix for each registration, in registration order; HandleAsync
        /// takes the first match, so earlier registrations win.
        /// </summary>
        private readonly List<RouteHandler> _routes = new List<RouteHandler>();
        /// <summary>
        /// Distinct lowercase path parts of the listener prefixes, set once in the constructor.
        /// </summary>
        private readonly string[] _prefixes;
        private static readonly Regex _rootPath = new Regex(@"^(?<prefix>\w*:\S*:\d*)?(?<path>\S*)", RegexOptions.Compiled);

        #endregion

        #region Constructor

        public Router(params string[] listenerPrefixes)
        {
            Microsoft.Requires.NotNullEmptyOrNullElements(listenerPrefixes, nameof(listenerPrefixes));
            _prefixes = listenerPrefixes.Select(p => _rootPath.Match(p)).Select(_ => _.Groups["path"].Value.ToLower()).Distinct().ToArray();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Связывает
        /// </summary>
        private void AddRoute(string method, string path, Action<HttpListenerContext, IEnumerable<string>> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            // Wraps the synchronous handler in Task.Run so it runs on the thread pool and fits the
            // Task-returning overload below.
            AddRoute(method, path,
                (context, @params) => Task.Run(() => httpHandler(context, @params)));
        }

        /// <summary>
        /// Связывает
        /// </summary>
        private void AddRoute(string method, string path, Func<HttpListenerContext, IEnumerable<string>, Task> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            // Registers the same handler under every prefix; for prefix "/api/" and path "items/"
            // the stored path is "/api/items", with trailing slashes trimmed and letters
            // lowercased to line up with the lowercased prefixes.
            foreach (var prefix in _prefixes)
                _routes.Add(new RouteHandler(method, (prefix + path).TrimEnd('/').ToLower(), httpHandler));
        }

        #endregion

        #region IRouter



        #region AddHandler

        public void AddHandler(string method, string path, Action<HttpListenerContext> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            // The block lambda returns nothing, so it binds to the Action overload of AddRoute and
            // runs through Task.Run; the route values are ignored.
            AddRoute(method, path,
                (context, _) =>
                {
                    httpHandler(context);
                });
        }

        public void AddHandler(string method, string path, Action<HttpListenerContext, string> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                (context, @params) =>
                {
                    // Takes only the first value; if the route yields none, values[0] throws
                    // inside the handler's task.
                    var values = @params.Take(1).ToArray();
                    httpHandler(context, values[0]);
                });
        }

        public void AddHandler(string method, string path, Action<HttpListenerContext, string, string> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                (context, @params) =>
                {
                    // Same pattern with two values, passed in the order the route yields them.
                    var values = @params.Take(2).ToArray();
                    httpHandler(context, values[0], values[1]);
                });
        }

        public void AddHandler(string method, string path, Action<HttpListenerContext, string, string, string> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                (context, @params) =>
                {
                    var values = @params.Take(3).ToArray();
                    httpHandler(context, values[0], values[1], values[2]);
                });
        }

        public void AddHandler(string method, string path, Action<HttpListenerContext, string, string, string, string> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                (context, @params) =>
                {
                    // Values beyond the fourth are dropped by Take.
                    var values = @params.Take(4).ToArray();
                    httpHandler(context, values[0], values[1], values[2], values[3]);
                });
        }

        #endregion AddHandler

        #region async

        public void AddHandler(string method, string path, Func<HttpListenerContext, Task> httpHandler)
        {
            // The async lambda returns a Task, so it binds straight to the Func overload of
            // AddRoute and skips Task.Run; ConfigureAwait(false) keeps the continuation off any
            // captured context.
            AddRoute(method, path,
                async (context, @params) =>
                {
                    await httpHandler(context).ConfigureAwait(false);
                });
        }

        public void AddHandler(string method, string path, Func<HttpListenerContext, string, Task> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                async (context, @params) =>
                {
                    var values = @params.Take(1).ToArray();
                    // Same value extraction as the synchronous overloads, awaited instead of
                    // wrapped.
                    await httpHandler(context, values[0]).ConfigureAwait(false);
                });
        }

        public void AddHandler(string method, string path, Func<HttpListenerContext, string, string, Task> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                async (context, @params) =>
                {
                    var values = @params.Take(2).ToArray();
                    await httpHandler(context, values[0], values[1]).ConfigureAwait(false);
                });
        }

        public void AddHandler(string method, string path, Func<HttpListenerContext, string, string, string, Task> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                async (context, @params) =>
                {
                    var values = @params.Take(3).ToArray();
                    await httpHandler(context, values[0], values[1], values[2]).ConfigureAwait(false);
                });
        }

        public void AddHandler(string method, string path, Func<HttpListenerContext, string, string, string, string, Task> httpHandler)
        {
            Microsoft.Requires.NotNull(httpHandler, nameof(httpHandler));
            AddRoute(method, path,
                async (context, @params) =>
                {
                    var values = @params.Take(4).ToArray();
                    await httpHandler(context, values[0], values[1], values[2], values[3]).ConfigureAwait(false);
                });
        }

        #endregion async

        #endregion IRouter

        #region IHttpRouter

        public async Task<bool> HandleAsync(HttpListenerContext context)
        {
            // Candidates are chosen by URL alone before the method is checked, which lets a known
            // path with the wrong method be told apart from an unknown path.
            var potential = _routes.Where(_ => _.IsPotential(context.Request.Url)).ToArray();
            if (potential.Length == 0)
            {
                _logger.Info("Не обрабатывает {url}", context.Request.Url);
                // False tells the caller this router did not handle the request and wrote no
                // response.
                return false;
            }
            // Among the URL candidates, the first in registration order whose HTTP method matches
            // wins.
            var handler = potential.FirstOrDefault(_ => _.IsMatch(context.Request.HttpMethod));
            if (handler == null)
            {
                // The path is known but no route takes this method, so the router answers 405
                // itself and reports the request as handled.
                await NetUtils.RespondAsync(context, HttpStatusCode.MethodNotAllowed, null, "Method not allowed").ConfigureAwait(false);
                return true;
            }

            try
            {
                await handler.ActAsync(context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception from the handler is logged and answered with a 500 whose body is
                // the exception message.
                _logger.Error(ex, "Ошибка создания ответа: {Exception}", ex.Message);
                await NetUtils.RespondAsync(context, HttpStatusCode.InternalServerError, null, ex.Message).ConfigureAwait(false);
            }

            // True is returned after success and after a 500 answer alike.
            return true;
        }

        #endregion IHttpRouter
    }
}
