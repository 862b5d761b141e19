using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace GarmeVan.Modules.ToastMessages
{
    internal static class ObservableCollectionExtensions
    {
        /// <summary>Orders the collection in place by the key (stable), moving items so bound views follow.</summary>
        public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector, bool descending = false)
        {
            var sorted = (descending ? collection.OrderByDescending(keySelector) : collection.OrderBy(keySelector)).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                var oldIndex = collection.IndexOf(sorted[i]);
                if (oldIndex != i)
                    collection.Move(oldIndex, i);
            }
        }
    }
}
