using GarmeVan.Modules.Contracts.Browsers;
using System.Diagnostics.CodeAnalysis;

namespace GarmeVan.Modules.Contracts.Browsers
{
	public class BrowserExtension
	{
        /// <summary>
        /// Gets the path to the extension's directory.
        /// </summary>
		public string Directory;

        /// <summary>
        /// Gets the id of the extension.
        /// </summary>
		public string Id;

        /// <summary>
        /// Gets the origin of the extension.
        /// </summary>
		public ExtensionOrigin Origin;
	}

    public enum ExtensionOrigin
    {
        Unknown = 0,

        User = 1,

        Chrome = 2
    }
}
