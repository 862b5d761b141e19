/*
 * Builds a single array with one instance of each concrete IAuxiliaryModule type it can create
 * from the assemblies loaded when the static constructor runs. Assemblies loaded later are never
 * scanned. Assemblies or types that fail are skipped without error.
 */
using Newtonsoft.Json.Linq;
using System;

namespace JsonRPC
{
    internal class AuxiliaryModules
    {
        internal static IAuxiliaryModule[] Modules { get; }

        static AuxiliaryModules()
        {
            var modules = new System.Collections.Generic.List<IAuxiliaryModule>();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types = null;

                // An assembly whose types cannot be enumerated is skipped whole, so the static
                // constructor never fails because of one bad assembly.
                try
                {
                    types = assembly.GetTypes();
                }
                catch
                {
                    continue;
                }

                foreach(var type in types)
                {
                    try
                    {
                        if (typeof(IAuxiliaryModule).IsAssignableFrom(type)
                            && !type.IsInterface && !type.IsAbstract)
                        {
                            // CreateInstance needs a parameterless constructor. A type without
                            // one, or whose constructor throws, is left out by the empty catch
                            // below.
                            var instance = (IAuxiliaryModule)Activator.CreateInstance(type);

                            modules.Add(instance);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            Modules = modules.ToArray();
        }
    }
}
