/*
 * Registers scripts that WebView2 runs on every newly created document. Placeholders in a function
 * source, or in a file's text, are replaced by argument values. The result is wrapped by
 * WrapInFunction, surrounded by fixed text, and passed to
 * AddScriptToExecuteOnDocumentCreatedAsync, whose task yields the script id.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

internal static class WebView2Extensions
{
    public static Task<string> AddFunctionToExecuteOnDocumentCreatedAsync(
        this CoreWebView2 webView,
        string functionSource,
        IDictionary<string, object> arguments = null)
    {
        if (arguments != null)
        {
            // Each key is surrounded by fixed delimiter strings to form its placeholder, and every
            // occurrence is replaced with the value's ToString(); a null value throws.
            foreach (var arg in arguments)
            {
                functionSource = functionSource.Replace(
                    StringResolver.GetString(-1889603981) + arg.Key + StringResolver.GetString(-1889604011),
                    arg.Value.ToString());
            }
        }

        var script = StringResolver.GetString(-1889603912) +
                     WrapInFunction(functionSource) +
                     StringResolver.GetString(-1889603962);

        return webView.AddScriptToExecuteOnDocumentCreatedAsync(script);
    }

    public static Task<string> AddFileToExecuteOnDocumentCreatedAsync(
        this CoreWebView2 webView,
        string filePath,
        IDictionary<string, object> arguments = null)
    {
        var script = File.ReadAllText(filePath);
        var directory = Path.GetDirectoryName(filePath);
        // The file text is prefixed with fixed strings joined to its path and directory, each with
        // one substring replaced. It then goes through the same placeholder and wrapping steps.
        var functionSource = StringResolver.GetString(-1889603941) +
                             filePath.Replace(StringResolver.GetString(-1889607450), StringResolver.GetString(-1889603842)) +
                             StringResolver.GetString(-1889603849) +
                             directory.Replace(StringResolver.GetString(-1889607450), StringResolver.GetString(-1889603842)) +
                             StringResolver.GetString(-1889603884) + script;

        return AddFunctionToExecuteOnDocumentCreatedAsync(webView, functionSource, arguments);
    }

    private static string WrapInFunction(string source)
    {
        return StringResolver.GetString(-1889603794) + source + StringResolver.GetString(-1889603805);
    }
}
