/*
 * Adds each callback to a static list for its type T, under a lock, so it stays reachable and is
 * never collected; it is returned unchanged.
 */
using System.Collections.Generic;

namespace GarmeVan.UIAutomation;

public static class CallbackGCCollectPreventer<T>
{
    private static readonly List<T> store = new List<T>();
    private static readonly object syncRoot = new object();

    public static T PreventGCCollect(T callback)
    {
        lock (syncRoot)
        {
            store.Add(callback);
        }

        return callback;
    }
}
