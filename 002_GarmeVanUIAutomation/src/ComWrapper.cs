/*
 * Gives each COM object at most one managed wrapper per wrapper type. ComWrapper<TCom, TWrapper>
 * keeps a static ConditionalWeakTable keyed by the COM object, so repeated lookups return the same
 * wrapper while that object stays reachable. Each entry can be collected together with its key.
 * Subclasses call the protected Get with a factory, and internal code gets the raw COM object back
 * through GetComObject.
 */
using JsonRPC;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarmeVan.UIAutomation;

public abstract class ComWrapper<TCom> : MarshalByRefRPCLifeTimeAwareInstance
    where TCom : class
{
    protected readonly TCom ComObject;

    protected ComWrapper(TCom comObject)
    {
        ComObject = comObject;
    }

    internal TCom GetComObjectInternal() => ComObject;

    protected static TWrapper? Get<TWrapper>(TCom comObject, System.Func<TWrapper> generator)
        where TWrapper : ComWrapper<TCom> =>
        ComWrapper<TCom, TWrapper>.Get(comObject, generator);
}

internal static class ComWrapperExtension
{
    internal static TCom? GetComObject<TCom>(this ComWrapper<TCom>? wrapper)
        where TCom : class =>
        wrapper?.GetComObjectInternal();
}

internal static class ComWrapper<TCom, TWrapper>
    where TCom : class
    where TWrapper : ComWrapper<TCom>
{

    /// <summary>
    /// There is one table, and so one lock, per TCom/TWrapper pair, shared by all three Get
    /// overloads.
    /// </summary>
    private static readonly ConditionalWeakTable<TCom, TWrapper> wrapperTable = new ConditionalWeakTable<TCom, TWrapper>();

    public static TWrapper? Get(TCom comObject, params object[] otherParams)
    {
        // Null gives null instead of a table entry, since ConditionalWeakTable rejects null keys.
        if (comObject == null)
        {
            return null;
        }

        TWrapper wrapper;

        // The lock lets only one thread at a time run GetValue, so the factory is called at most
        // once per key. Without it, racing threads could each build a wrapper and only one would
        // be kept.
        lock (wrapperTable)
        {
            // Builds TWrapper through a constructor that takes the COM object followed by
            // otherParams, in that order. If no such constructor exists, Activator throws.
            wrapper = wrapperTable.GetValue(comObject, 
                com => (TWrapper)System.Activator.CreateInstance(
                    typeof(TWrapper),
                    (new[] { comObject })
                    .Concat(otherParams)
                    .ToArray())
                );
        }

        return wrapper;
    }

    public static TWrapper? Get(TCom comObject, System.Func<TCom, TWrapper> generator)
    {
        if (comObject == null)
        {
            return null;
        }

        TWrapper wrapper;

        lock (wrapperTable)
        {
            wrapper = wrapperTable.GetValue(comObject, 
                _ => generator(comObject)
            );
        }

        return wrapper;
    }

    public static TWrapper? Get(TCom comObject, System.Func<TWrapper> generator)
    {
        if (comObject == null)
        {
            return null;
        }

        TWrapper wrapper;

        lock (wrapperTable)
        {
            wrapper = wrapperTable.GetValue(comObject,
                _ => generator()
            );
        }

        return wrapper;
    }
}
