using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Linq;

namespace GarmeVan.Modules.Browsers.Edge.JavaScriptCOM
{
    // WARNING: this object/methods are accessible to unprotected websites and could be used for exploits if not implemented correctly!
    // never put untransformed user-input into the address or strings for JS functions!
    /// <summary>
    /// RPC wrapper for usage from JavaScript, created by MessageClientFactory.Create
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MessageClientProxy : IDisposable
    {
        private readonly JsonRPC.MessageClient _client;
        private readonly object _lock = new object();
        private bool _disposed;
        private bool _debugMode;
        private readonly Action<Action> _dispatcher;

        public MessageClientProxy(string address, Action<Action> dispatcher)
        {
            _dispatcher = dispatcher;
            _client = NetPipeClient.MessageClient(address, "MessageClientProxy(" + address + ")");
            _client.AllowRequestProxies = false;
            _client.Start(Int32.MaxValue, false);
        }

        public void notify(string methodName, string jsonArguments, string stackTrace = null)
        {
            writeLogEvent(stackTrace, "notify");
            var args = JArray.Parse(jsonArguments).Select(a => (object)a).ToArray();
            _client.Notify(methodName, args);
        }

        public void send(string methodName, string jsonArguments, string stackTrace = null)
        {
            writeLogEvent(stackTrace, "send");
            var args = JArray.Parse(jsonArguments).Select(a => (object)a).ToArray();
            _client.Send(methodName, args);
        }

        public string request(string methodName, string jsonArguments, string stackTrace = null)
        {
            writeLogEvent(stackTrace, "request");
            var args = JArray.Parse(jsonArguments).Select(a => (object)a).ToArray();
            return _client.Request<JToken>(methodName, args)?.ToString(Newtonsoft.Json.Formatting.None) ?? "null";
        }

        public int registerCallback(string name, object callback, string stackTrace = null)
        {
            writeLogEvent(stackTrace, "registerCallback");
            return _client.RegisterCallback(name, new JsonRPC.UntransformedEventCallbackEventHandler(args =>
                 {
                     if (_disposed)
                         return;

                     try
                     {
                         _dispatcher(() =>
                         {
                             try
                             {
                                 ComInvoker.InvokeJavascriptCallback(callback,
                                     args.ToString());
                             }
                             catch (System.Exception)
                             {
                                 // occurs when the application has been exited while the callback was still queued
                             }
                         });
                     }
                     catch (System.Exception)
                     {
                         // occurs when the application has been exited while the callback was still queued
                     }
                 }),
                 false
            );
        }

        public void unregisterCallback(string name, int callbackId, string stackTrace = null)
        {
            _client.UnregisterCallback(name, callbackId);
            writeLogEvent(stackTrace, "unregisterCallback");
        }

        /// <summary>
        /// used to trace the javascript stack trace when calling notify/send/request/registerCallback/unregisterCallback with the stack trace parameter
        /// </summary>
        private void writeLogEvent(string stackTrace, string apiName)
        {
            if (!_debugMode || string.IsNullOrEmpty(stackTrace))
                return;
            Trace.WriteLine(apiName + " called from JavaScript:\r\n" + stackTrace);
        }

        public void crash()
        {
            throw new Exception("Crash called from JavaScript");
        }

        public void activateDebugMode()
        {
            _debugMode = true;
        }

        public bool isConnected()
        {
            return _client.IsStarted;
        }

        /// <summary>
        /// cleanup and close all client connections
        /// </summary>
        public void dispose()
        {
           Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _client.Dispose();
            }
        }
    }
}
