/*
 * Lifetime-aware instance with int-returning AddRef and ReleaseRef counts, plus an IDisposable
 * from UseReference.
 */
using System;

namespace JsonRPC
{
    public interface IRPCRefCountedInstance : IRPCLifeTimeAwareInstance
    {
        int AddRef();

        int ReleaseRef();

        IDisposable UseReference();
    }
}
