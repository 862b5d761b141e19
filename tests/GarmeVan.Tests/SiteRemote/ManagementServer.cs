using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace GarmeVan.Tests.SiteRemote
{
    // Plain stand-in for the remote management server's HTTPS endpoints on loopback, with a
    // self-signed certificate for localhost (localhost.pfx): each GET path+query is answered
    // with the status and JSON the given function returns.
    internal sealed class ManagementServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 certificate = new X509Certificate2(
            ReadAll(typeof(ManagementServer).Assembly.GetManifestResourceStream("localhost.pfx")), "test");
        private readonly Func<string, (int, string)> answer;

        public ManagementServer(Func<string, (int status, string json)> answer)
        {
            this.answer = answer;
            listener.Start();
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Answer(client));
            }
        }

        private async Task Answer(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try { await ssl.AuthenticateAsServerAsync(certificate); } catch (Exception) { return; }
                var reader = new StreamReader(ssl);
                string target = (await reader.ReadLineAsync()).Split(' ')[1];
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                var (status, json) = answer(target);
                var body = Encoding.UTF8.GetBytes(json ?? string.Empty);
                var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} X\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                await ssl.WriteAsync(head, 0, head.Length);
                await ssl.WriteAsync(body, 0, body.Length);
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream()) { stream.CopyTo(memory); return memory.ToArray(); }
        }

        public void Dispose() => listener.Stop();
    }
}
