namespace Dralevio.Framework.WebServers
{
#region INCLUDED NAMESPACES
    using System.Net;
    using System.Threading.Tasks;
    using System;
#endregion

    /// <summary>
    /// A controller interface that provides a way to register routes.
    /// </summary>
    public interface IController
    {
        void RegisterRoutes(IRouter router);
    }

    /// <summary>
    /// Abstracts the way to add a handler to an HTTP listener context for a certain method and path.
    /// </summary>
    public interface IRouter
    {
        void AddHandler(string method, string path, Action<HttpListenerContext> httpHandler);
        void AddHandler(string method, string path, Action<HttpListenerContext, string> httpHandler);
        void AddHandler(string method, string path, Action<HttpListenerContext, string, string> httpHandler);
        void AddHandler(string method, string path, Action<HttpListenerContext, string, string, string> httpHandler);
        void AddHandler(string method, string path, Action<HttpListenerContext, string, string, string, string> httpHandler);
        void AddHandler(string method, string path, Func<HttpListenerContext, Task> httpHandler);
        void AddHandler(string method, string path, Func<HttpListenerContext, string, Task> httpHandler);
        void AddHandler(string method, string path, Func<HttpListenerContext, string, string, Task> httpHandler);
        void AddHandler(string method, string path, Func<HttpListenerContext, string, string, string, Task> httpHandler);
        void AddHandler(string method, string path, Func<HttpListenerContext, string, string, string, string, Task> httpHandler);
    }
}
