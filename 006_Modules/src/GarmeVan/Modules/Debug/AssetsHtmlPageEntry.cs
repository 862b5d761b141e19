/*
 * Describes one HTML page from an assets directory for a debug page list. It holds a display name
 * made by splitting the directory name at case changes, optional settings read from a JSON file in
 * that directory, and the URL used to open the page. The constructor picks the URL form from a
 * settings flag and the browser engine. OpenCommand, built on first use, grants object-model
 * access to that URL and then asks the browsers service to open a UI browser configured from the
 * same settings.
 */
using System.IO;
using System.Text;
using System.Windows;
using DryIoc;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.ObjectModelAccess;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Modules.Debug
{
    public class AssetsHtmlPageEntry
    {
        private SimpleCommand mOpenCommand;
        private readonly IContainer mContainer;
        private readonly JObject mSettings;
        private readonly string mName;
        private readonly string mUrl;

        public AssetsHtmlPageEntry(IContainer container, string directoryPath, string indexFilePath, BrowserEngineType engine)
        {
            mContainer = container;
            // For example, directory "DevToolsUI" becomes "Dev Tools UI", and "HTMLPage" becomes
            // "HTML Page".
            mName = SplitPascalCaseString(Path.GetFileName(directoryPath));

            var sidecarJson = Path.Combine(directoryPath, "ui-settings.json");
            if (File.Exists(sidecarJson))
            {
                var json = File.ReadAllText(sidecarJson);
                mSettings = JObject.Parse(json);
            }
            else
            {
                // With no settings file the settings are an empty object, so the flag below reads
                // as false and default browser settings are used.
                mSettings = new JObject();
            }

            var openInNewWindow = mSettings.Value<bool>("OpenDebugPagesInNewWindow");
            // Backslashes become forward slashes so the path works as a URL and the "Assets/UI"
            // search below can match.
            var urlString = indexFilePath.Replace('\\', '/');

            if (openInNewWindow)
            {
                var indexFilePathIndex = urlString.IndexOf(@"Assets/UI", System.StringComparison.InvariantCultureIgnoreCase);
                // The index path must contain "Assets/UI" (ignoring case). IndexOf returns -1
                // otherwise, and Substring(-1) throws.
                urlString = urlString.Substring(indexFilePathIndex);
                string baseUrl;
                if (engine == BrowserEngineType.AppContainer)
                {
                    // The AppContainer engine drops the "Assets/" prefix, so
                    // "Assets/UI/Foo/index.html" becomes "UI/Foo/index.html" under its resource
                    // base.
                    urlString = urlString.Substring("Assets/".Length);
                    baseUrl = "garmevan://resources/assets/";
                }
                else
                {
                    baseUrl = "garmevan-res://garmevan/";
                }

                mUrl = baseUrl + urlString;
            }
            else
            {
                // The full local file path goes through the load-file route unchanged.
                mUrl = "garmevan://web/window-load-file/" + urlString;
            }
        }

        public string Name => mName;
        public string Url => mUrl;

        /// <summary>
        /// Built once and cached in mOpenCommand.
        /// </summary>
        public SimpleCommand OpenCommand => mOpenCommand ?? (mOpenCommand = new SimpleCommand(obj =>
        {
            var filter = mContainer.Resolve<IObjectModelAccess>();
            var filterEntry = new ObjectModelUrlFilter
            {
                HasAccess = true,
                Filter = new UrlFilter { Url = Url }
            };
            // Removing before adding keeps one grant for this URL when the command runs more than
            // once.
            filter.RemoveFilter(filterEntry);
            filter.AddFilter(filterEntry);

            var controller = mContainer.Resolve<IBrowsers>();
            // The sidecar JSON doubles as browser settings. InitialUrl and the tab-limit check are
            // then overridden, whatever the file says.
            var uiBrowserSettings = mSettings.ToObject<UiBrowserSettings>(JsonSerializerHelper.DefaultSerializer);
            uiBrowserSettings.InitialUrl = mUrl;
            uiBrowserSettings.CheckTabCountLimitsOnCreation = false;

            controller.CreateUiBrowser(uiBrowserSettings, null, null);
        }));

        private static string SplitPascalCaseString(string text, bool preserveAcronyms = true)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            var newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (var i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                {
                    // A space goes before an uppercase letter in two cases: after a lowercase
                    // non-space character, or, with preserveAcronyms on, at the last capital of an
                    // acronym that is followed by a lowercase letter. A trailing capital after
                    // capitals gets no space.
                    if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                        (preserveAcronyms && char.IsUpper(text[i - 1]) &&
                         i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                    {
                        newText.Append(' ');
                    }
                }

                newText.Append(text[i]);
            }

            return newText.ToString();
        }
    }
}
