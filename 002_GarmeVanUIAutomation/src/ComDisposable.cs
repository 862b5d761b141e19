/*
 * Wraps a COM object so that a using block calls Marshal.ReleaseComObject on it at Dispose. A null
 * value is skipped, and From lets T be inferred.
 */
using System.Runtime.InteropServices;

namespace GarmeVan.UIAutomation;

public class ComDisposable<T> : System.IDisposable
{
    public readonly T Value;

    public ComDisposable(T comObject)
    {
        Value = comObject;
    }

    public void Dispose()
    {
        if(!(Value is null)) Marshal.ReleaseComObject(Value);
    }
}

public static class ComDisposable
{
    public static ComDisposable<T> From<T>(T comObject)
    {
        return new ComDisposable<T>(comObject);
    }
}
