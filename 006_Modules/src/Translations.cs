/// <summary>Log texts of the top-level module classes (the resource class is not in the repo; these are the members they use).</summary>
internal static class Translations
{
    internal const string Service_Start = "Starting screen reader service {0}";

    internal const string Service_Stop = "Stopping screen reader service {0}";

    internal const string WebView2_InvalidCookieCfg = "WebView2: invalid cookie configuration ";

    internal const string WebView2_InvalidCookieUrl = "WebView2: invalid cookie URL ";
}

/// <summary>Error texts of the top-level module classes (the resource class is not in the repo; this is the member they use).</summary>
internal static class Strings
{
    internal const string TimeoutForCreatingCoreWebView2 = "Creating the WebView2 control timed out after {0} seconds";
}
