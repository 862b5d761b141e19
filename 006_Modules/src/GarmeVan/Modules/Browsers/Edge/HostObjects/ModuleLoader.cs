using System.Collections.Generic;
using System.IO;

namespace GarmeVan.Modules.Browsers.Edge.HostObjects
{
    /////////////////////////////
    // WARNING: this object is accessible to unprotected websites and must not give access to anything that could break out of
    // the JSON RPC protocol; any of its public methods can and will be called by unprotected websites and could be used for exploits!
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ModuleLoader
    {
        internal static readonly List<string> SearchDirectories = new List<string>();

        // doesn't need to be bounded, can only store limited number of keys anyway, which are located on disk
        private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();
        private static readonly object _cacheLock = new object();

        public string LoadModule(string modulePath)
        {
            string json;
            var key = modulePath.ToLowerInvariant();
            lock (_cacheLock)
            {
                if (_cache.TryGetValue(key, out json))
                    return json;

                // JSON, because we cannot access JS objects in COM
                json = Newtonsoft.Json.Linq.JObject.FromObject(new ModuleDocument
                {
                    ModulePath = modulePath,
                    DirectoryPath = Path.GetDirectoryName(modulePath),
                    Content = File.ReadAllText(modulePath),
                    IsModule = !modulePath.EndsWith(".json", System.StringComparison.InvariantCultureIgnoreCase)
                }).ToString();

                _cache.Add(key, json);
                return json;
            }
        }

        /// <summary>
        /// Resolves the path to the module, known script extensions are tried if none is given.
        /// Rooted paths are used as they are, relative paths are resolved against the current directory
        /// and plain module names are searched in the search directories.
        /// </summary>
        public string ResolveModulePath(string moduleName, string currentDirectory)
        {
            if (Path.GetExtension(moduleName) == string.Empty)
            {
                // when no file extension was given, first assume .js then .json and then .jse
                return ResolveModulePath(moduleName + ".js", currentDirectory)
                    ?? ResolveModulePath(moduleName + ".json", currentDirectory)
                    ?? ResolveModulePath(moduleName + ".jse", currentDirectory)
                    ?? ResolveModulePath(moduleName + ".jsm", currentDirectory);
            }

            var isFullPath = Path.IsPathRooted(moduleName);
            if (!isFullPath && !moduleName.StartsWith("."))
            {
                // search in roots when no path information was specified

                foreach (var root in SearchDirectories)
                {
                    string fullPath = Path.Combine(root, moduleName);
                    if (File.Exists(fullPath))
                        return Path.GetFullPath(fullPath);
                }

                if (!moduleName.Contains("/"))
                {
                    // convenience: try adding '_Resources/' in case module was placed there (no need to specify full path then!):
                    return ResolveModulePath("_Resources/" + moduleName, currentDirectory);
                }
            }
            else
            {
                if (isFullPath)
                {
                    if (File.Exists(moduleName))
                        return Path.GetFullPath(moduleName);
                }
                else
                {
                    var moduleFullPath = Path.Combine(currentDirectory, moduleName);
                    if (File.Exists(moduleFullPath))
                        return Path.GetFullPath(moduleFullPath);
                }
            }

            return null;
        }

        private sealed class ModuleDocument
        {
            public string ModulePath;
            public string DirectoryPath;
            public string Content;
            public bool IsModule;
        }
    }
}
