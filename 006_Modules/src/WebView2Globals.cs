using System.IO;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Environment;
using Microsoft.Web.WebView2.Core;

/// <summary>
/// What all WebView2 tabs share: one WebView2 environment (user data in the user's GarmeVan folder; in-private
/// tabs use it too, their profile is made in-private by the control's creation properties) and the page-bridge
/// script every document runs first (a file beside the installation; the front end ships it, it is not in the repo).
/// </summary>
internal sealed class WebView2Globals
{
    private readonly object syncRoot = new object();
    private readonly IEnvironment environment;
    private Task<CoreWebView2Environment> environmentTask;

    public WebView2Globals(IEnvironment environment)
    {
        this.environment = environment;
    }

    public CoreWebView2Environment Environment { get; private set; }

    public string InitializationFilePath =>
        Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.InstallationDirectory).ToString(), "WebView2", "initialization.js");

    public Task<CoreWebView2Environment> GetEnvironmentAsync(bool inPrivate)
    {
        lock (syncRoot)
        {
            return environmentTask ??= CreateEnvironmentAsync();
        }
    }

    private async Task<CoreWebView2Environment> CreateEnvironmentAsync()
    {
        string userDataFolder = Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.UserFolder).ToString(), "WebView2");
        Environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
        return Environment;
    }
}
