using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GarmeVan.SiteRemote;

namespace GarmeVan.Tests.SiteRemote
{
    // Plays the remote client's local API (027) on loopback: each request is recorded as
    // "METHOD path body" and answered with the status and JSON the given function returns.
    internal sealed class LocalApi : IRemoteClientPortResolver, IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, string, (int, string)> answer;
        public readonly List<string> Requests = new List<string>();

        public LocalApi(Func<string, string, (int status, string json)> answer)
        {
            this.answer = answer;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://localhost:{Port}/");
            listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        public string Body(int i) => Requests[i].Substring(Requests[i].IndexOf(' ', Requests[i].IndexOf(' ') + 1) + 1);

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests) Requests.Add(context.Request.HttpMethod + " " + path + " " + body);
                var (status, json) = answer(context.Request.HttpMethod, path);
                var bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
