/*
 * Holds one route: a controller name, a slash-split path template and a handler. A URI matches
 * when the segment counts agree and each segment either equals its template part, ignoring case,
 * or that part is a {placeholder}. Execution hands the handler the segments found at placeholder
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Core.Modularity {
    internal sealed class RouteInfo {
        private string controller;
        private string[] actionSegments;
        private Func<HttpListenerContext, IEnumerable<string>, Task> controllerAction;

        public RouteInfo(string controller, string path, Func<HttpListenerContext, IEnumerable<string>, Task> controllerAction) {
            this.controller = controller;
            // The template "/users/{id}" splits to "", "users", "{id}", which lines up with
            // Uri.Segments "/", "users/", "42" once the slashes are trimmed.
            this.actionSegments = path.Split('/');
            this.controllerAction = controllerAction;
        }

        public bool IsController(string controller) {
            return string.Equals(this.controller, controller, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsRequestSupported(Uri uri) {
            if (uri.Segments.Count() == this.actionSegments.Length) {
                return uri.Segments.Select(s => s.Trim('/')).Zip(this.actionSegments, (s, a) => new { seg = s, act = a }).All(p => string.Equals(p.act, p.seg, StringComparison.OrdinalIgnoreCase) || (p.act.StartsWith("{", StringComparison.Ordinal) && p.act.EndsWith("}", StringComparison.Ordinal)));
            }

            return false;
        }

        private IEnumerable<string> GetActionArguments(HttpListenerContext context) {
            // Evaluated lazily. Zip stops at the shorter sequence, so placeholder values such as
            // "42" for {id} are complete only for URIs that IsRequestSupported accepts.
            return context.Request.Url.Segments.Select(s => s.Trim('/')).Zip(this.actionSegments, (s, a) => new { seg = s, act = a }).Where(p => p.act.StartsWith("{", StringComparison.Ordinal) && p.act.EndsWith("}", StringComparison.Ordinal)).Select(p => p.seg);
        }

        public Task TryExecuteAsync(HttpListenerContext context) {
            // A null handler yields an already-completed task.
            return this.controllerAction?.Invoke(context, this.GetActionArguments(context)) ?? Task.CompletedTask;
        }
    }
}
