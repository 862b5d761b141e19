using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class ValueEncryptor
{
    public static byte[] EncryptValue(object value, ulong metaValue, IMeasuredSource cipher, RandomNumberGenerator randomNumberGenerator)
    {
        byte[] array = ToBytes(value);
        byte[] array2 = UInt64ToBytes(metaValue);
        return EncryptBytes(array, array2, cipher, randomNumberGenerator);
    }

    public static byte[] EncryptBytes(byte[] data, byte[] metaData, IMeasuredSource cipher, RandomNumberGenerator randomNumberGenerator)
    {
        if (data.Length == 0)
        {
            throw new ArgumentException();
        }
        int num = cipher.Count;
        byte[] array;
        int num2 = data.Length;
        int num3 = num2 % num;
        int num4 = (num2 + (num - 1)) / num;
        if (num3 == 0)
        {
            array = new byte[num2];
            Buffer.BlockCopy(data, 0, array, 0, num2);
        }
        else
        {
            int iterations = GetIterations(num3);
            byte[] array2 = new KeyDerivation(data, metaData, iterations).GetBytes(num);
            if (num4 == 1)
            {
                array = array2;
            }
            else
            {
                array = new byte[num * num4];
                Buffer.BlockCopy(array2, 0, array, num * (num4 - 1), num);
            }
            Buffer.BlockCopy(data, 0, array, 0, data.Length);
        }
        fh.iNZ932h8OLkScjXLKEr0CPF(array, 0, array.Length / 4 * 4, metaData);
        byte[] array3 = new byte[cipher.Capacity * num4];
        int num5 = cipher.Capacity;
        for (int i = 0; i < num4; i++)
        {
            cipher.TransformBlock(array, num * i, num, array3, num5 * i, randomNumberGenerator);
        }
        return array3;
    }

    private static int GetIterations(int chunkSize)
    {
        if (chunkSize >= 8)
        {
            return 1;
        }
        return 200;
    }

    public static byte[] ToBytes(object value)
    {
        if (value is sbyte)
        {
            return new byte[1] { (byte)(sbyte)value };
        }
        if (value is byte)
        {
            return new byte[1] { (byte)value };
        }
        if (value is short)
        {
            return Int16ToBytes((short)value);
        }
        if (value is ushort)
        {
            return UInt16ToBytes((ushort)value);
        }
        if (value is int)
        {
            return Int32ToBytes((int)value);
        }
        if (value is uint)
        {
            return UInt32ToBytes((uint)value);
        }
        if (value is long)
        {
            return Int64ToBytes((long)value);
        }
        if (value is ulong)
        {
            return UInt64ToBytes((ulong)value);
        }
        if (value is byte[])
        {
            return (byte[])value;
        }
        if (value is string)
        {
            return Encoding.Unicode.GetBytes((string)value);
        }
        if (value is System.Collections.IEnumerable enumerable)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                foreach (object item in enumerable)
                {
                    byte[] array = ToBytes(item);
                    memoryStream.Write(array, 0, array.Length);
                }
                return memoryStream.ToArray();
            }
        }
        throw new ArgumentOutOfRangeException(StringTable.aud(-1276476005));
    }

    private static byte[] Int16ToBytes(short value)
    {
        return UInt16ToBytes((ushort)value);
    }

    private static byte[] UInt16ToBytes(ushort value)
    {
        byte[] array = new byte[2];
        array[1] = (byte)value;
        array[0] = (byte)(value >> 8);
        return array;
    }

    private static byte[] Int32ToBytes(int value)
    {
        return UInt32ToBytes((uint)value);
    }

    private static byte[] UInt32ToBytes(uint value)
    {
        byte[] array = new byte[4];
        array[3] = (byte)value;
        array[2] = (byte)(value >> 8);
        array[1] = (byte)(value >> 16);
        array[0] = (byte)(value >> 24);
        return array;
    }

    private static byte[] Int64ToBytes(long value)
    {
        return UInt64ToBytes((ulong)value);
    }

    private static byte[] UInt64ToBytes(ulong value)
    {
        byte[] array = new byte[8];
        array[7] = (byte)value;
        array[6] = (byte)(value >> 8);
        array[5] = (byte)(value >> 16);
        array[4] = (byte)(value >> 24);
        array[3] = (byte)(value >> 32);
        array[2] = (byte)(value >> 40);
        array[1] = (byte)(value >> 48);
        array[0] = (byte)(value >> 56);
        return array;
    }
}
