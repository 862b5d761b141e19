using System;
using System.IO;

internal sealed class ResourceStore
{
    [ThreadStatic]
    private static Stream stream;

    [ThreadStatic]
    private static TransformProvider provider;

    [ThreadStatic]
    private static CryptoTransformBase sharedTransform;

    private static int? blockSize;

    private static Stream OpenStream()
    {
        return (Stream)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "`EceW=BSg6", null);
    }

    private static int GetIntValue()
    {
        return (int)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "-s^.d=BSg(", null);
    }

    private static byte[] GetFirstBytes()
    {
        return (byte[])ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "@9m2H=BSg#", null);
    }

    private static byte[] GetSecondBytes()
    {
        return (byte[])ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "2I0Wr=BSfr", null);
    }

    public static void WriteChunk(string fileName, byte[] bytes, int offset, int count)
    {
        if (stream == null)
        {
            stream = OpenStream();
        }
        CopyChunk(GetOffset(fileName), bytes, offset, count);
    }

    public static byte[] ReadChunk(string fileName)
    {
        if (stream == null)
        {
            stream = OpenStream();
        }
        long num = GetOffset(fileName);
        byte[] array = new byte[4];
        CopyChunk(num, array, 0, 4);
        int num2 = ByteOrder.ReadInt32(array, 0);
        Array.Clear(array, 0, array.Length);
        byte[] array2 = new byte[num2];
        CopyChunk(num + 4, array2, 0, num2);
        return array2;
    }

    private static CryptoTransformBase GetTransform(out bool shared)
    {
        shared = true;
        if (sharedTransform != null)
        {
            return sharedTransform;
        }
        if (provider != null)
        {
            shared = false;
            return provider.EZtKU6aNJfAYHrVbYXB();
        }
        TransformProvider ac2 = CreateProvider();
        CryptoTransformBase da2 = ac2.EZtKU6aNJfAYHrVbYXB();
        if (da2.IsReusable)
        {
            sharedTransform = da2;
            ac2.Dispose();
        }
        else
        {
            provider = ac2;
            shared = false;
        }
        return da2;
    }

    private static int GetBlockSize()
    {
        if (blockSize.HasValue)
        {
            return blockSize.Value;
        }
        CryptoTransformBase transform = GetTransform(out var shared);
        blockSize = new int?(transform.BlockSize);
        if (!shared)
        {
            transform.Dispose();
        }
        return blockSize.Value;
    }

    private static TransformProvider CreateProvider()
    {
        return (TransformProvider)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "cWsja=BSgR", null);
    }

    private static void CopyChunk(long offset, byte[] bytes, int index, int count)
    {
        ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "\u002C$eM^=BSgW", new object[4] { offset, bytes, index, count });
    }

    private static void StoreBytes(long offset, byte[] bytes)
    {
        ResourceBridge.GetEngine().RunMethod(ResourceBridge.GetResourceStream(), "X'K%==BSf:", new object[2] { offset, bytes });
    }

    private static long GetOffset(string fileName)
    {
        return (long)ResourceBridge.GetEngine().Execute(ResourceBridge.GetResourceStream(), "k$;;#=BSf/", new object[1] { fileName });
    }
}
