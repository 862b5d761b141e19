/*
 * Runs Hints.exe from the GarmeVan folder under a watchdog that pings it over RPC and allows
 * restarts. Before the base start, MigrateResources re-extracts the Hints resource folder into the
 * user folder when that folder is missing or when its ini records a licence name different from
 * the environment's. Language and Enabled are serialized to Hints-Settings.cfg on construction and
 * on every language change, but only when that file already exists.
 */
using JsonRPC;
using Newtonsoft.Json;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.IO;
using System.Threading.Tasks;

internal sealed class WatchdogConfigurator : WatchdogModuleBase
{
    private readonly Settings settings = new Settings();

    public WatchdogConfigurator(ILocalization localization, IEnvironment environment, ILogger logger, IGarmeVanServiceProcesses garmeVanServiceProcesses) : base(localization, environment, logger, garmeVanServiceProcesses)
    {
        // Enabled is set once here and not changed anywhere else in this class.
        settings.Enabled = true;
        settings.Language = this.localization.CurrentLanguage;
        Update();
    }

    protected override ScreenReaderType GetScreenReaderType()
    {
        return ScreenReaderType.Hints;
    }

    protected override Task StartCoreAsync()
    {
        MigrateResources();
        return base.StartCoreAsync();
    }

    protected override WatchdogConfig GetWatchdogConfig()
    {
        {
            // The path is rebuilt on each call from the expanded GarmeVan folder, e.g. a folder of
            // C:\GV gives C:\GV\Hints\Hints.exe.
            string processFile = Path.Combine(Path.Combine(System.Environment.ExpandEnvironmentVariables(Constants.GarmeVanFolder), "Hints"), "Hints.exe");
            return new WatchdogConfig
            {
                Process = new ProcessConfig
                {
                    FilePath = processFile,
                    Arguments = "+ConsoleMode",
                    StartAsChildProcess = true,
                    UseShellExecute = true
                },
                PingBehavior = new PingBehaviorConfig { PingType = PingType.Rpc },
                ExitBehavior = new ExitBehaviorConfig { RestartBehavior = new RestartBehaviorConfig { AllowRestarts = true }, TimeToWaitForExitInSeconds = 0 }
            };
        }
    }

    protected override void OnLanguageChanged(string language)
    {
        // Monitor locks are reentrant, so the nested lock on the same object inside Update does
        // not deadlock.
        lock (settings)
        {
            settings.Language = language;
            Update();
        }
    }

    private void Update()
    {
        lock (settings)
        {
            var settingsFile = Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.UserFolder).ToString(), "Hints-Settings.cfg");
            // The settings file is never created here; if it is absent, the language change stays
            // in memory only.
            if (!File.Exists(settingsFile)) return;
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(settings, JsonSerializerHelper.DefaultSerializerSettings));
        }
    }

    private void MigrateResources()
    {
        var hintsFolderInUserFolder = Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.UserFolder).ToString(), "Hints");
        var licenceNameInGarmevanLD = environment.GetWellKnownVariable(WellKnownEnvironmentVariables.LicenseName).ToString();
        if (!Directory.Exists(hintsFolderInUserFolder))
        {
            extractResourcesFolder(hintsFolderInUserFolder, licenceNameInGarmevanLD);
        }
        else
        {
            var licenceNameInHintsIni = readLicenceFromHintsIni(hintsFolderInUserFolder);
            // A missing ini or a missing licence line yields null, which differs from any non-null
            // licence name and so forces re-extraction.
            if (licenceNameInGarmevanLD != licenceNameInHintsIni)
            {
                extractResourcesFolder(hintsFolderInUserFolder, licenceNameInGarmevanLD);
            }
        }
    }

    private void extractResourcesFolder(string hintsFolderInUserFolder, string licenceNameInGarmevanLD)
    {
        var resourceZipWithLicence = Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.GarmeVanResourcesFolder).ToString(), "Resources-With-Licence.zip");
        // The zip is extracted into the parent of the Hints folder, which is the user folder
        // itself.
        var destinationFolder  = Path.GetDirectoryName(hintsFolderInUserFolder);
        // The existing folder is deleted first because ExtractToDirectory throws an IOException
        // when a file it would write already exists.
        if (Directory.Exists(hintsFolderInUserFolder))
        {
            Directory.Delete(hintsFolderInUserFolder, true);
        }
        System.IO.Compression.ZipFile.ExtractToDirectory(resourceZipWithLicence, destinationFolder);
        // The licence is recorded after extraction so the next start compares equal and skips
        // re-extraction.
        writeLicenceToHintsIni(hintsFolderInUserFolder, licenceNameInGarmevanLD);
    }

    private void writeLicenceToHintsIni(string hintsFolder, string licenceName)
    {
        const string HintsLicence = "Hints.licence";
        var hintsIniFile = Path.Combine(hintsFolder, "KeyStroke_Hints.ini");
        if (!File.Exists(hintsIniFile))
        {
            return;
        }
        string[] lines = File.ReadAllLines(hintsIniFile);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            // Only the first line starting with the key is replaced; if none matches, the file is
            // rewritten unchanged.
            if (line.StartsWith(HintsLicence))
            {
                lines[i] = HintsLicence + " = " + licenceName;
                break;
            }
        }

        File.WriteAllLines(hintsIniFile, lines);
    }

    private string readLicenceFromHintsIni(string hintsFolder)
    {
        const string HintsLicence = "Hints.licence";
        var hintsIniFile = Path.Combine(hintsFolder, "KeyStroke_Hints.ini");
        if (!File.Exists(hintsIniFile))
        {
            return null;
        }
        string[] lines = File.ReadAllLines(hintsIniFile);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (line.StartsWith(HintsLicence))
            {
                // The value is the text between the first and second '=', trimmed, e.g.
                // "Hints.licence = Standard" returns "Standard".
                return line.Split('=')[1].Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// Serialized as the entire content of Hints-Settings.cfg with the default serializer settings.
    /// </summary>
    private class Settings
    {
        public string Language { get; set; }

        public bool Enabled { get; set; }
    }
}
