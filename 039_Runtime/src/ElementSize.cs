using System;

internal sealed class ElementSize<T0>
{
    public static readonly int ElementSize2 = Buffer.ByteLength(new T0[1]);
}
