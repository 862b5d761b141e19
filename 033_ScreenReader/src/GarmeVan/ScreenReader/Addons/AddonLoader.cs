using System;
using System.Linq;
using System.Reflection;

namespace GarmeVan.ScreenReader.Addons
{
    /// <summary>
    /// Creates an <see cref="ExternalAddon"/> for each <see cref="IAddonModule"/> an assembly holds and lets the module initialize it.
    /// </summary>
    internal static class AddonLoader
    {
        public static ExternalAddon[] LoadFromFilePath(string filePath, ScreenReader screenReader)
        {
            return LoadFromAssembly(screenReader, Assembly.LoadFrom(filePath));
        }

        public static ExternalAddon[] LoadFromAssembly(ScreenReader screenReader, Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(type => typeof(IAddonModule).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
                .Select(type =>
                {
                    var module = (IAddonModule)Activator.CreateInstance(type);
                    var addon = new ExternalAddon(screenReader, type.FullName, 0);
                    module.Initialize(addon, screenReader);
                    return addon;
                })
                .ToArray();
        }
    }
}
