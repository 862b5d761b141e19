/*
 * Reports whether the file at a given path is a .NET assembly that references an assembly with the
 * given simple name; a missing path or any load or read failure yields false.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GarmeVan.Watchdog
{
    public class PongerModuleChecker : MarshalByRefObject
    {
        public bool Check(string assemblyOrExeFilePath, string pongerAssemblyName)
        {
            try
            {
                if (string.IsNullOrEmpty(assemblyOrExeFilePath) || !System.IO.File.Exists(assemblyOrExeFilePath))
                    return false;
                var assy = Assembly.LoadFile(assemblyOrExeFilePath);
                return assy.GetReferencedAssemblies().Any(el => el?.Name == pongerAssemblyName);
            }
            catch
            {
            }
            return false;
        }
    }
}
