using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GarmeVan.Modules.Browsers;
using GarmeVan.Modules.Contracts.Browsers;
using Xunit;

namespace GarmeVan.Tests.Modules.Browsers
{
    // URL guessing against a loopback HTTP server that the requests reach as their proxy; it answers only the
    // hosts it serves and refuses tunnels (https).
    public class UrlGuesserTests
    {
        private static async Task ServeAsync(TcpListener listener, string servedHost)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (InvalidOperationException) { return; } // stopped, also before this accept began ("Not listening")
                catch (SocketException) { return; }
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    string request = await reader.ReadLineAsync();
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                    string status = request.StartsWith("HEAD http://" + servedHost + "/") ? "200 OK" : "502 Bad Gateway";
                    var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(answer, 0, answer.Length);
                }
            }
        }

        [Fact]
        public async Task GuessesFirstRespondingForm()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IWebProxy previous = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Task server = ServeAsync(listener, "www.a.test");
            try
            {
                var guesser = new UrlGuesser();
                Assert.Equal("http://www.a.test/", await guesser.GuessRespondingUrlAsync("http://a.test", SmartUrlGuessStrategy.Serial));
                Assert.Equal("http://www.a.test/", await guesser.GuessRespondingUrlAsync("https://a.test", SmartUrlGuessStrategy.Parallel));
                Assert.Null(await guesser.GuessRespondingUrlAsync("http://b.test", SmartUrlGuessStrategy.Serial));
                Assert.Null(await guesser.GuessRespondingUrlAsync("http://a.test:8080", SmartUrlGuessStrategy.Serial));
            }
            finally
            {
                WebRequest.DefaultWebProxy = previous;
                listener.Stop();
                await server;
            }
        }
    }
}
