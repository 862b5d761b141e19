/*
 * Resolves placeholder names to local values: folders under the working directory or system
 * special folders, the machine name, version parts and link time of the entry assembly, OS version
 * parts, and browser version strings. A static constructor fills the four browser fields once per
 * process, from a text file under the working directory and from the WebView2 runtime. Any value
 * not found stays "undefined". TryHandle first checks the name with CanHandle and only then calls
 * GetExpandedVariable. That method walks a chain of case-insensitive name tests and returns the
 * first match as a JToken.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Environment;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using static GarmeVan.Modules.Contracts.Environment.WellKnownEnvironmentVariables;

namespace GarmeVan.Modules.Environment
{
    public class WellKnownEnvironmentVariableHandler : IEnvironmentVariableHandler
    {
        /// <summary>
        /// Browser strings shared by all instances. Only the static constructor writes them, and
        /// each keeps "undefined" when its source is missing or has no Edge/ token.
        /// </summary>
        private static string browserVersion = "undefined";
        private static string browser_7 = "undefined";
        private static string edge = "undefined";
        private static string edge_7 = "undefined";
        private static readonly Assembly _entryAssembly;

        static WellKnownEnvironmentVariableHandler()
        {
            // Uses the calling assembly when GetEntryAssembly returns null. All build values below
            // come from this assembly.
            _entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            TryGetWebrowserVersion();
            TryGetWebview2BrowserVersion();
        }

        private static void TryGetWebrowserVersion()
        {
            // The path is relative to the current directory, not the assembly folder, so the
            // result depends on the working directory when the type is first used.
            var path = Path.Combine(Directory.GetCurrentDirectory(), "Resources", "InstalledBrowserVersions.txt");
            if (!File.Exists(path))
            {
                return;
            }

            GetEdgeVersion(File.ReadAllText(path), ref browserVersion, ref browser_7);
        }

        private static void TryGetWebview2BrowserVersion()
        {
            // Any exception from the runtime query is swallowed, because an exception escaping a
            // static constructor would leave the type unusable for the rest of the process.
            try
            {
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
                GetEdgeVersion(version, ref edge, ref edge_7);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the whole text as the version and builds a second string from everything before
        /// Edge/ with Edge/7. appended. For example, "Mozilla/5.0 Edge/18.1" gives edgeVersion
        /// "Mozilla/5.0 Edge/18.1" and edge_7 "Mozilla/5.0 Edge/7.". Null, empty, or text without
        /// Edge/ (matched ignoring case) leaves both refs untouched.
        /// </summary>
        private static void GetEdgeVersion(string version, ref string edgeVersion, ref string edge_7)
        {
            if (string.IsNullOrEmpty(version))
            {
                return;
            }

            var indexOf = version.IndexOf("Edge/", StringComparison.InvariantCultureIgnoreCase);

            if (indexOf >= 0)
            {
                edgeVersion = version;
                edge_7 = version.Substring(0, indexOf) + "Edge/7.";
            }
        }

        public bool TryHandle(string variable, string parameters, ExpandOptions expandOptions, out EnvironmentVariableHandlerResult result)
        {
            // The out value is null whenever false is returned.
            result = null;

            if (!CanHandle(variable))
            {
                return false;
            }

            result = new EnvironmentVariableHandlerResult(GetExpandedVariable(variable, parameters, expandOptions), false);
            return true;
        }

        /// <summary>
        /// Tests run in order and the first match wins. The parameters and expandOptions arguments
        /// are not consulted. A name that passes CanHandle but matches no branch reaches the
        /// ArgumentException at the end.
        /// </summary>
        private JToken GetExpandedVariable(string variable, string parameters, ExpandOptions expandOptions)
        {
            if (VariableNameIs(variable, ApplicationDirectory) || VariableNameIs(variable, InstallationDirectory))
            {
                // This path and the profile, Windows and system folders below get a trailing
                // backslash; the Path.Combine results do not.
                return Directory.GetCurrentDirectory() + @"\";
            }

            if (VariableNameIs(variable, Logdir))
            {
                return Path.Combine(Directory.GetCurrentDirectory(), "Logs");
            }

            if (VariableNameIs(variable, AppData))
            {
                return Path.Combine(Directory.GetCurrentDirectory(), "Data");
            }
            if (VariableNameIs(variable, ProgramData))
            {
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GarmeVan");
            }
            if (VariableNameIs(variable, ApplicationDataDir))
            {
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Nordetra GarmeVan 7");
            }
            if (VariableNameIs(variable, Desktop))
            {
                var desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory);
                // Cuts off as many characters as \Desktop has from the end of the common desktop
                // path, so C:\Users\Public\Desktop becomes C:\Users\Public before the subfolder is
                // added.
                desktop = desktop.Substring(0, desktop.Length - @"\Desktop".Length);
                return Path.Combine(desktop, "GarmeVan");
            }
            if (VariableNameIs(variable, ComputerName))
            {
                return System.Environment.MachineName;
            }
            if (VariableNameIs(variable, Temp))
            {
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Temp");
            }
            if (VariableNameIs(variable, BuildDate))
            {
                // Returns the link time read from the entry assembly's file header as a Windows
                // file time: a long count of 100-nanosecond ticks since 1601.
                var dateTime = GetAssemblyTimestamp(_entryAssembly.Location);
                return dateTime.ToFileTime();
            }
            if (VariableNameIs(variable, BuildNumber))
            {
                return _entryAssembly.GetName().Version.Build;
            }
            if (VariableNameIs(variable, BuildMajor))
            {
                return _entryAssembly.GetName().Version.Major;
            }
            if (VariableNameIs(variable, BuildMinor))
            {
                return _entryAssembly.GetName().Version.Minor;
            }
            if (VariableNameIs(variable, BuildVersion))
            {
                return _entryAssembly.GetName().Version.ToString();
            }
            if (VariableNameIs(variable, BuildVersionShort))
            {
                var version = _entryAssembly.GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
            if (VariableNameIs(variable, BuildVersionShorter))
            {
                var version = _entryAssembly.GetName().Version;
                return $"{version.Major}.{version.Minor}";
            }

            if (VariableNameIs(variable, OsBuildNumber))
            {
                // Returns the OS major number. For 10.0.19045 this is 10, while OsBuildFix below
                // returns 19045 and OsBuildMinor returns 0.
                return System.Environment.OSVersion.Version.Major;
            }
            if (VariableNameIs(variable, OsBuildFix))
            {
                return System.Environment.OSVersion.Version.Build;
            }
            if (VariableNameIs(variable, OsBuildMinor))
            {
                return System.Environment.OSVersion.Version.Minor;
            }
            if (VariableNameIs(variable, OsVersion))
            {
                return System.Environment.OSVersion.Version.ToString();
            }
            if (VariableNameIs(variable, BrowserVersion))
            {
                return browserVersion;
            }
            if (VariableNameIs(variable, EdgeVersion))
            {
                return edge;
            }
            if (VariableNameIs(variable, DependenciesVersion))
            {
                // Joins OS major and minor with both Edge strings. On OS 10.0 with no Edge/ found,
                // the result is "10.0.undefined.undefined".
                return $"{System.Environment.OSVersion.Version.Major}.{System.Environment.OSVersion.Version.Minor}.{edge_7}.{edge}";
            }
            if (VariableNameIs(variable, BrowserComponentsVersion))
            {
                return $"{System.Environment.OSVersion.Version.Major}.{System.Environment.OSVersion.Version.Minor}.{browser_7}";
            }
            // These two literal names are not enum members, so CanHandle accepts them separately.
            if (VariableNameIs(variable, "SKUser") || VariableNameIs(variable, UserProfile))
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + @"\";
            }
            if (VariableNameIs(variable, WindowsDir))
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + @"\";
            }
            if (VariableNameIs(variable, SystemDir))
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + @"\";
            }
            if (VariableNameIs(variable, "SKTempDir") || VariableNameIs(variable, TempDir))
            {
                return Path.GetTempPath();
            }
            if (VariableNameIs(variable, UserData))
            {
                // The product's own location is not in the repository: a folder under the working
                // directory, as for Logs and Data.
                return Path.Combine(Directory.GetCurrentDirectory(), "UserData");
            }
            if (VariableNameIs(variable, CryptoKeyMD5))
            {
                // The key is not in the repository: the value stays empty.
                return JValue.CreateNull();
            }
            if (VariableNameIs(variable, IsWindowsKiosk))
            {
                // This handler always reports true.
                return true;
            }
            throw new ArgumentException("Unknown environment variable", nameof(variable));
        }

        private bool CanHandle(string variable)
        {
            // Enum.TryParse runs with ignoreCase true, matching GetExpandedVariable, which also
            // ignores case. The two literal names are
            // accepted in any case.
            if (Enum.TryParse(variable, true, out WellKnownEnvironmentVariables _) || VariableNameIs(variable, "SKUser") || VariableNameIs(variable, "SKTempDir"))
            {
                return true;
            }

            return false;
        }

        [SuppressMessage("Design", "CC0091:Use static method", Justification = "Non static to simplify transition of concrete usages to IEnvironmentExpander")]
        private bool VariableNameIs(string variableNameFromTemplate, string variableName)
        {
            // Invariant-culture comparison ignoring case, so "userprofile" matches "UserProfile".
            return variableNameFromTemplate.Equals(variableName, StringComparison.InvariantCultureIgnoreCase);
        }

        [SuppressMessage("Design", "CC0091:Use static method", Justification = "Non static to simplify transition of concrete usages to IEnvironmentExpander")]
        private bool VariableNameIs(string variableNameFromTemplate, WellKnownEnvironmentVariables wellKnownEnvironmentVariable)
        {
            return VariableNameIs(variableNameFromTemplate, wellKnownEnvironmentVariable.ToString());
        }

        /// <summary>
        /// Reads the link timestamp from the PE header. The 32-bit value at offset 60 gives the
        /// position of the PE signature. The timestamp lies 8 bytes past it, after the 4-byte
        /// signature and the 2-byte machine and section-count fields; a header offset of 128 gives
        /// startPos 136. Only the first 2048 bytes are read, so the header must lie within them.
        /// The value is seconds since the Unix epoch, and only the whole-hour part of the local UTC
        /// offset is added.
        /// </summary>
        private static DateTime GetAssemblyTimestamp(string filePath)
        {
            var fileByteArray = new byte[2048];
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Read(fileByteArray, 0, 2048);
            }

            var startPos = BitConverter.ToInt32(fileByteArray, 60) + 8;

            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(BitConverter.ToInt32(fileByteArray, startPos));

            return dateTime.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Hours);
        }
    }
}
