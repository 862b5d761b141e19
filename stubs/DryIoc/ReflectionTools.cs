// Stand-in for DryIoc (not served by NuGet here): the reflection helper the Teltemex plug-in calls.
using System;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public static class ReflectionTools
    {
        /// <summary>The type's only public instance constructor, or null when it has none or several.</summary>
        public static ConstructorInfo GetSingleConstructorOrNull(this Type type, bool includeNonPublic = false)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | (includeNonPublic ? BindingFlags.NonPublic : 0);
            var constructors = type.GetConstructors(flags);
            return constructors.Length == 1 ? constructors[0] : null;
        }
    }
}
