using System;
using System.IO;
using System.Text;

namespace JsonRPC.Windows.NetPipes
{
    /// <summary>
    /// A message on the pipe: its UTF-8 length as 4 bytes (little-endian), then the UTF-8 text.
    /// </summary>
    internal static class NetPipeFrames
    {
        public static void Write(Stream stream, string message)
        {
            var payload = Encoding.UTF8.GetBytes(message);
            var frame = new byte[4 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(frame, 0, 4);
            payload.CopyTo(frame, 4);

            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads the next message; <c>null</c> once the other side has closed the pipe.</summary>
        public static string Read(Stream stream)
        {
            var header = ReadExactly(stream, 4);
            if (header == null)
                return null;
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(header);

            var payload = ReadExactly(stream, BitConverter.ToInt32(header, 0));
            return payload == null ? null : Encoding.UTF8.GetString(payload);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var offset = 0;

            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                    return null;
                offset += read;
            }

            return buffer;
        }
    }
}
