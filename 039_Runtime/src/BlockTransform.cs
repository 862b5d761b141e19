using System;
using System.Security.Cryptography;

internal static class BlockTransform
{
    public static byte[] TransformBytes(Array array, ScreenRect roundKeys, Func<byte[]> rentKeyBuffer)
    {
        if (array == null)
        {
            return null;
        }
        if (array.Length == 0)
        {
            return new byte[0];
        }
        int num = Buffer.ByteLength(array);
        byte[] array3 = new byte[num];
        byte[] array2 = array as byte[];
        byte[] array4 = array2;
        byte[] array5 = null;
        if (array4 == null)
        {
            array5 = new byte[Math.Min(num, 16)];
            array4 = array5;
        }
        int num2 = 0;
        int num3 = num / 16;
        byte[] array6 = null;
        if (num3 > 0)
        {
            array6 = rentKeyBuffer();
            for (int j = 0; j < num3; j++)
            {
                int num9 = 0;
                if (array2 != null)
                {
                    num9 = num2;
                }
                else
                {
                    Buffer.BlockCopy(array, num2, array5, 0, 16);
                }
                int num10 = num2;
                array3[num10++] = array4[num9 + array6[0]];
                array3[num10++] = array4[num9 + array6[1]];
                array3[num10++] = array4[num9 + array6[2]];
                array3[num10++] = array4[num9 + array6[3]];
                array3[num10++] = array4[num9 + array6[4]];
                array3[num10++] = array4[num9 + array6[5]];
                array3[num10++] = array4[num9 + array6[6]];
                array3[num10++] = array4[num9 + array6[7]];
                array3[num10++] = array4[num9 + array6[8]];
                array3[num10++] = array4[num9 + array6[9]];
                array3[num10++] = array4[num9 + array6[10]];
                array3[num10++] = array4[num9 + array6[11]];
                array3[num10++] = array4[num9 + array6[12]];
                array3[num10++] = array4[num9 + array6[13]];
                array3[num10++] = array4[num9 + array6[14]];
                array3[num10++] = array4[num9 + array6[15]];
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array3, num2, roundKeys.Left);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array3, num2 + 4, roundKeys.Top);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array3, num2 + 8, roundKeys.Right);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array3, num2 + 12, roundKeys.Bottom);
                num2 += 16;
            }
        }
        if (num2 < num)
        {
            num3 = (num - num2) / 4;
            if (num3 > 0)
            {
                if (array6 == null)
                {
                    array6 = rentKeyBuffer();
                }
                for (int k = 0; k < num3; k++)
                {
                    int num4 = 0;
                    if (array2 != null)
                    {
                        num4 = num2;
                    }
                    else
                    {
                        Buffer.BlockCopy(array, num2, array5, 0, 4);
                    }
                    int num5 = num2;
                    array3[num5++] = array4[num4 + array6[16]];
                    array3[num5++] = array4[num4 + array6[17]];
                    array3[num5++] = array4[num4 + array6[18]];
                    array3[num5++] = array4[num4 + array6[19]];
                    KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array3, num2, roundKeys.Left);
                    num2 += 4;
                }
            }
        }
        int num6 = num - num2;
        if (num6 > 0)
        {
            Buffer.BlockCopy(array, num2, array3, num2, num6);
            KeyedPermutation.B6Yv0OmNYYowAyiEY5f(array3, num2, roundKeys.Left);
        }
        if (array6 != null)
        {
            Array.Clear(array6, 0, array6.Length);
        }
        if (array5 != null)
        {
            Array.Clear(array5, 0, array5.Length);
        }
        return array3;
    }

    public static T[] TransformToArray<T>(byte[] bytes, int offset, ScreenRect roundKeys, Func<byte[]> rentKeyBuffer, bool needsConversion)
    {
        byte[] array = null;
        if (bytes == null)
        {
            return null;
        }
        if (bytes.Length - offset <= 0)
        {
            return new T[0];
        }
        byte[] array2 = new byte[Math.Min(bytes.Length - offset, 16)];
        int num = bytes.Length - offset;
        int num2 = 0;
        T[] array3 = new T[num / ElementSize<T>.ElementSize2];
        byte[] array4 = null;
        if ((object)array3 is byte[])
        {
            array = (object)array3 as byte[];
        }
        else
        {
            array4 = new byte[array2.Length];
            array = array4;
        }
        byte[] array5 = null;
        int num3 = (num - num2) / 16;
        if (num3 > 0)
        {
            array5 = rentKeyBuffer();
            for (int j = 0; j < num3; j++)
            {
                Array.Copy(bytes, num2 + offset, array2, 0, 16);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array2, 0, roundKeys.Left);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array2, 4, roundKeys.Top);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array2, 8, roundKeys.Right);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array2, 12, roundKeys.Bottom);
                int num4 = 0;
                int num5 = 0;
                if ((object)array == (object)array3)
                {
                    num5 = num2;
                }
                array[num5 + array5[0]] = array2[num4++];
                array[num5 + array5[1]] = array2[num4++];
                array[num5 + array5[2]] = array2[num4++];
                array[num5 + array5[3]] = array2[num4++];
                array[num5 + array5[4]] = array2[num4++];
                array[num5 + array5[5]] = array2[num4++];
                array[num5 + array5[6]] = array2[num4++];
                array[num5 + array5[7]] = array2[num4++];
                array[num5 + array5[8]] = array2[num4++];
                array[num5 + array5[9]] = array2[num4++];
                array[num5 + array5[10]] = array2[num4++];
                array[num5 + array5[11]] = array2[num4++];
                array[num5 + array5[12]] = array2[num4++];
                array[num5 + array5[13]] = array2[num4++];
                array[num5 + array5[14]] = array2[num4++];
                array[num5 + array5[15]] = array2[num4++];
                if ((object)array != (object)array3)
                {
                    Buffer.BlockCopy(array, 0, array3, num2, 16);
                }
                num2 += 16;
            }
        }
        num3 = (num - num2) / 4;
        if (num3 > 0)
        {
            if (array5 == null)
            {
                array5 = rentKeyBuffer();
            }
            for (int k = 0; k < num3; k++)
            {
                Array.Copy(bytes, num2 + offset, array2, 0, 4);
                KeyedPermutation.qSWFc6zjSeJwzCq5iKnIiGKV5Cpz(array2, 0, roundKeys.Left);
                int num6 = 0;
                int num7 = 0;
                if ((object)array == (object)array3)
                {
                    num7 = num2;
                }
                array[num7 + array5[16]] = array2[num6++];
                array[num7 + array5[17]] = array2[num6++];
                array[num7 + array5[18]] = array2[num6++];
                array[num7 + array5[19]] = array2[num6++];
                if ((object)array != (object)array3)
                {
                    Buffer.BlockCopy(array4, 0, array3, num2, 4);
                }
                num2 += 4;
            }
        }
        int num8 = num - num2;
        if (num8 > 0)
        {
            Array.Copy(bytes, num2 + offset, array2, 0, num8);
            KeyedPermutation.B6Yv0OmNYYowAyiEY5f(array2, 0, roundKeys.Left);
            Buffer.BlockCopy(array2, 0, array3, num2, num8);
        }
        if (array5 != null)
        {
            Array.Clear(array5, 0, array5.Length);
        }
        Array.Clear(array2, 0, array2.Length);
        if (array4 != null)
        {
            Array.Clear(array4, 0, array4.Length);
        }
        if (needsConversion && !BitConverter.IsLittleEndian && array3.Length != 0 && ElementSize<T>.ElementSize2 != 1)
        {
            SwapByteOrder(array3);
        }
        return array3;
    }

    private static void SwapByteOrder<T>(T[] array)
    {
        int typeSize = ElementSize<T>.ElementSize2;
        if (typeSize == 1)
        {
            return;
        }
        byte[] array2 = new byte[typeSize];
        byte[] array3 = new byte[typeSize];
        for (int i = 0; i < array.Length; i++)
        {
            Buffer.BlockCopy(array, i * typeSize, array2, 0, typeSize);
            if (typeof(T) == typeof(float) && !SingleConverterFlag.Q)
            {
                array[i] = (T)(object)ByteOrder.ReadSingle(array2, 0);
                continue;
            }
            if (typeof(T) == typeof(double) && !DoubleConverterFlag.Q)
            {
                array[i] = (T)(object)ByteOrder.ReadDouble(array2, 0);
                continue;
            }
            for (int j = 0; j < typeSize; j++)
            {
                array3[typeSize - j - 1] = array2[j];
            }
            Buffer.BlockCopy(array3, 0, array, i * typeSize, typeSize);
        }
        Array.Clear(array2, 0, array2.Length);
        Array.Clear(array3, 0, array3.Length);
    }
}
