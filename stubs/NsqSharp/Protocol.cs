// Stand-in for NsqSharp's wire layer (package not served): NSQ's TCP protocol ("  V2" magic, commands,
// size-prefixed frames: 0 response, 1 error, 2 message) as the stub's Producer and Consumer need it.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace NsqSharp.Core
{
    internal sealed class Conn : IDisposable
    {
        public const int FrameResponse = 0, FrameError = 1, FrameMessage = 2;

        private readonly TcpClient client;
        private readonly Stream stream;

        private Conn(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public static async Task<Conn> ConnectAsync(string address)
        {
            var sep = address.LastIndexOf(':');
            var client = new TcpClient();
            await client.ConnectAsync(address.Substring(0, sep), int.Parse(address.Substring(sep + 1))).ConfigureAwait(false);
            var conn = new Conn(client);
            await conn.stream.WriteAsync(Encoding.ASCII.GetBytes("  V2"), 0, 4).ConfigureAwait(false);
            return conn;
        }

        public Task CommandAsync(string line, byte[] body = null)
        {
            var head = Encoding.UTF8.GetBytes(line + "\n");
            var buffer = new byte[head.Length + (body == null ? 0 : 4 + body.Length)];
            Buffer.BlockCopy(head, 0, buffer, 0, head.Length);
            if (body != null)
            {
                WriteInt32(buffer, head.Length, body.Length);
                Buffer.BlockCopy(body, 0, buffer, head.Length + 4, body.Length);
            }
            return stream.WriteAsync(buffer, 0, buffer.Length);
        }

        /// <summary>Reads one frame; null when the server closed the connection.</summary>
        public async Task<Tuple<int, byte[]>> ReadFrameAsync()
        {
            var size = await ReadAsync(4).ConfigureAwait(false);
            if (size == null) return null;
            var frame = await ReadAsync(ReadInt32(size, 0)).ConfigureAwait(false);
            if (frame == null) return null;
            var data = new byte[frame.Length - 4];
            Buffer.BlockCopy(frame, 4, data, 0, data.Length);
            return Tuple.Create(ReadInt32(frame, 0), data);
        }

        /// <summary>Sends a command and reads its response: "OK" or an error frame (thrown).</summary>
        public async Task<string> RequestAsync(string line, byte[] body = null)
        {
            await CommandAsync(line, body).ConfigureAwait(false);
            var frame = await ReadFrameAsync().ConfigureAwait(false) ?? throw new IOException("connection closed by nsqd");
            var text = Encoding.UTF8.GetString(frame.Item2);
            if (frame.Item1 == FrameError) throw new InvalidOperationException(text);
            return text;
        }

        private async Task<byte[]> ReadAsync(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = await stream.ReadAsync(buffer, read, count - read).ConfigureAwait(false)) == 0) return null;
            return buffer;
        }

        public static int ReadInt32(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        public static void WriteInt32(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24); b[at + 1] = (byte)(value >> 16); b[at + 2] = (byte)(value >> 8); b[at + 3] = (byte)value;
        }

        public void Dispose() => client.Dispose();
    }
}
