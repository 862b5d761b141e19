/*
 * Decides whether a window satisfies a ChildWindowFilter by testing the window's children against
 * the filter's child filters.
 */
using System.Linq;
using Newtonsoft.Json;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Windows;

namespace GarmeVan.Modules.Contracts.Windows
{
    public static class ChildWindowFilterExtension
    {
        public static bool IsMatching(this ChildWindowFilter that, IWindow window,
            IChildWindowEnumerator childWindowEnumerator)
        {
            // With no filters, every window matches and its children are not enumerated.
            if (that.Filters.Length == 0) return true;

            var childWindows = childWindowEnumerator.EnumerateChildren(window);

            // One filter matching one child is enough here; otherwise every filter needs a
            // matching child, and different filters may share the same child.
            if (!that.MustMatchAllChildWindows) return that.Filters.Any(x => childWindows.Any(w => x.IsMatching(w, childWindowEnumerator)));

            return that.Filters.All(x => childWindows.Any(w => x.IsMatching(w, childWindowEnumerator)));
        }
    }
}
