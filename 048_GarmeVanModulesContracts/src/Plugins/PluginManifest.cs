/*
 * Describes a plugin as a plain settable record. It holds the plugin's type name, the paths of its
 * assembly, JavaScript module and initialization script, and its directory.
 */
namespace GarmeVan.Modules.Contracts.Plugins
{
    public class PluginManifest
    {
        /// <summary>
        /// Each property only stores and returns its backing field, so null or relative paths pass
        /// through unchanged.
        /// </summary>
        string _Type;

        public string Type
        {
            get { return this._Type; }
            set { this._Type = value; }
        }

        string _AssemblyPath;

        public string AssemblyPath
        {
            get { return this._AssemblyPath; }
            set { this._AssemblyPath = value; }
        }

        string _JavaScriptModulePath;

        public string JavaScriptModulePath
        {
            get { return this._JavaScriptModulePath; }
            set { this._JavaScriptModulePath = value; }
        }

        string _InitializationScriptPath;

        public string InitializationScriptPath
        {
            get { return this._InitializationScriptPath; }
            set { this._InitializationScriptPath = value; }
        }

        string _Directory;

        public string Directory
        {
            get { return this._Directory; }
            set { this._Directory = value; }
        }
    }
}
