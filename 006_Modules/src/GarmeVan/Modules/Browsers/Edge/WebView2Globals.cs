using System;
using System.IO;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Environment;
using Microsoft.Web.WebView2.Core;

namespace GarmeVan.Modules.Browsers.Edge
{
    /// <summary>
    /// The WebView2 environments shared by all browser tabs (one for normal, one for in-private tabs) and the script
    /// every page runs first.
    /// </summary>
    public class WebView2Globals
    {
        private readonly IEnvironment environment;
        private readonly object syncRoot = new object();
        private Task<CoreWebView2Environment> normal;
        private Task<CoreWebView2Environment> inPrivate;

        public WebView2Globals(IEnvironment environment)
        {
            this.environment = environment;
            InitializationFilePath = Path.Combine(
                environment.GetWellKnownVariable(WellKnownEnvironmentVariables.InstallationDirectory).ToString(),
                "GarmeVanEdgeBridge.js");
        }

        /// <summary>The environment of normal tabs, once created.</summary>
        public CoreWebView2Environment Environment => normal is { Status: TaskStatus.RanToCompletion } ? normal.Result : null;

        /// <summary>The script every page runs on document creation (page bridge).</summary>
        public string InitializationFilePath { get; }

        public Task<CoreWebView2Environment> GetEnvironmentAsync(bool inPrivateMode)
        {
            lock (syncRoot)
            {
                if (inPrivateMode)
                    return inPrivate ??= CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), "GarmeVan.WebView2." + Guid.NewGuid().ToString("N")));

                return normal ??= CoreWebView2Environment.CreateAsync(null, Path.Combine(
                    environment.GetWellKnownVariable(WellKnownEnvironmentVariables.GarmeVanCachePath).ToString(), "WebView2"));
            }
        }
    }
}
