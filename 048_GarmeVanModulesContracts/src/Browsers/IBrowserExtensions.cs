using System.Diagnostics.CodeAnalysis;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
    /// <summary>
    /// Represents the browser extensions
    /// </summary>
    [RPC("garmeVan.browsers.extensions")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Short for extensions")]
    public interface IBrowserExtensions
    {
        /// <summary>
        /// Returns all extension instances
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        BrowserExtension[] All { get; }

        [RPC(CacheType.DefaultAllow)]
        string GetNativeMessagingHostManifestFileLocation(string application);

        /// <summary>
        /// Adds an extension instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void AddExtension(BrowserExtension extension);

        /// <summary>
        /// Adds all built-in GarmeVan extensions
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void AddSystemExtensions();

        /// <summary>
        /// Removes an extension instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void RemoveExtension(BrowserExtension extension);

        [RPC(CacheType.DefaultAllow)]
        void ClearExtensions();
    }
}
