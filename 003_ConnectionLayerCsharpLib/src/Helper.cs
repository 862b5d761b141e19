/*
 * Decodes a byte buffer as default-encoded text, cutting it at the first zero byte or at the
 * array's end.
 */
using System;
using System.Text;

namespace Connection.Layer.Csharp.Lib
{
    public class Helper
    {
        public static string BytesToString(byte[] bytes)
        {
            int index = Array.IndexOf(bytes, (byte)0);
            int actualLength = index >= 0 ? index : bytes.Length;
            return Encoding.Default.GetString(bytes, 0, actualLength);
        }
    }
}
