/*
 * Configures the Narrator watchdog. It starts a program from the System32 folder as a child
 * process, treats the process as alive while it runs, and ends it by killing each process it is
 * given. On a language change it picks an installed voice from an HKLM key, preferring a match on
 * both main and sub language over a main-language match. It then writes that voice to an HKCU
 * value, or deletes the value when no voice is found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Watchdog;

/// <summary>
/// Watchdog process implementation for the Windows Narrator screenreader.
/// </summary>
internal sealed class SpeechWatchdogSettings : WatchdogModuleBase
{
    /// <summary>
    /// Parses voice registry key names. ParseVoiceKey reads its groups by name, and any key name
    /// the pattern does not match is skipped.
    /// </summary>
    private readonly Regex voiceKeyPattern = new Regex(StringResolver.GetString(-1889603191));

    /// <summary>
    /// Initializes a new instance of the <see cref="T:SpeechWatchdogSettings"/> class.
    /// </summary>
    /// <param name="localization">
    /// The localization object that can be used to create localized text.
    /// </param>
    /// <param name="environment">
    /// The environment object that can be used to resolve well-known paths.
    /// </param>
    /// <param name="logger">
    /// The logger instance to use.
    /// </param>
    /// <param name="garmeVanServiceProcesses">
    /// GarmeVan service process instance to get process information
    /// or to execute service actions.
    /// </param>
    public SpeechWatchdogSettings(
        ILocalization localization,
        IEnvironment environment,
        ILogger logger,
        GarmeVan.Common.Contracts.Service.IGarmeVanServiceProcesses garmeVanServiceProcesses)
        : base(localization, environment, logger, garmeVanServiceProcesses)
    {
    }

    /// <summary>
    /// Gets the screen reader type this watchdog instance is responsible for.
    /// </summary>
    protected override ScreenReaderType GetScreenReaderType()
    {
        return ScreenReaderType.Narrator;
    }

    /// <summary>
    /// Gets the configuration of the watchdog process.
    /// </summary>
    protected override WatchdogConfig GetWatchdogConfig()
    {
        var filePath = Path.Combine(
            environment.GetWellKnownVariable(WellKnownEnvironmentVariables.System32Path).ToString(),
            StringResolver.GetString(-1889603132));
        // TimeToWaitForExitInSeconds is 0 and CustomTerminationAction is KillProcesses, so the
        // watchdog base receives a handler that kills the processes itself.
        return new WatchdogConfig
        {
            Process = new ProcessConfig
            {
                FilePath = filePath,
                StartAsChildProcess = true,
                UseShellExecute = true,
            },
            PingBehavior = new PingBehaviorConfig
            {
                PingType = PingType.ProcessRunning,
            },
            ExitBehavior = new ExitBehaviorConfig
            {
                TimeToWaitForExitInSeconds = 0,
                CustomTerminationAction = KillProcesses,
            },
        };
    }

    private void KillProcesses(Process[] processes)
    {
        // Each process is killed separately. A failure is logged as a warning and the loop
        // continues, so the remaining processes are still tried.
        foreach (var process in processes)
        {
            try
            {
                logger.Verbose(StringResolver.GetString(-1889603113) + WatchdogController.DescribeProcess(process));
                process.Kill();
            }
            catch (Exception ex)
            {
                logger.Warn(StringResolver.GetString(-1889601986) + WatchdogController.DescribeProcess(process) + StringResolver.GetString(-1889601939) + ex.Message);
            }
        }
    }

    /// <summary>
    /// Applies the voice that matches the given language.
    /// </summary>
    protected override void OnLanguageChanged(string language)
    {
        var voice = GetVoiceForLanguage(language);
        // A missing voice only raises a warning. The method carries on so the stored value is
        // deleted below.
        if (voice == null)
        {
            logger.Warn(StringResolver.GetString(-1889601946) + language + StringResolver.GetString(-1889601959));
        }

        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
        // CreateSubKey opens the key or creates it if absent, so the value can be written even
        // when the key did not exist yet.
        using var settingsKey = baseKey.CreateSubKey(StringResolver.GetString(-1889601966));
        if (voice != null)
        {
            settingsKey?.SetValue(StringResolver.GetString(-1889601909), voice);
        }
        else
        {
            settingsKey?.DeleteValue(StringResolver.GetString(-1889601909), false);
        }
    }

    private string GetVoiceForLanguage(string language)
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        using var voicesKey = baseKey.OpenSubKey(StringResolver.GetString(-1889601899));
        if (voicesKey == null)
        {
            return null;
        }

        string[] subKeyNames = voicesKey.GetSubKeyNames() ?? Array.Empty<string>();
        var voiceEntries = subKeyNames.Select(ParseVoiceKey).Where(entry => entry != null).ToArray();
        // For example, "de-AT" gives main "de" and sub "AT". Because the first and last parts are
        // taken, a tag without a hyphen yields the whole tag for both.
        var mainLanguage = language.Split(new char[1] { '-' }).First<string>();
        var subLanguage = language.Split(new char[1] { '-' }).LastOrDefault<string>();

        // The first pass requires both main and sub language to match, ignoring case, and skips
        // entries that have no sub-language.
        var voiceEntry = subLanguage != null
            ? voiceEntries.FirstOrDefault(entry =>
                    entry.SubLanguage != null &&
                    entry.MainLanguage.Equals(mainLanguage, StringComparison.OrdinalIgnoreCase) &&
                    entry.SubLanguage.Equals(subLanguage, StringComparison.OrdinalIgnoreCase))
            : null;

        // When there is no exact match, the first entry whose main language matches is taken
        // whatever its sub-language, so "de-AT" can select a "de-DE" voice.
        voiceEntry ??= voiceEntries.FirstOrDefault(entry => entry.MainLanguage.Equals(mainLanguage, StringComparison.OrdinalIgnoreCase));
        if (voiceEntry == null)
            return null;

        using var voiceKey = voicesKey.OpenSubKey(voiceEntry.Voice);
        // The voice name is the subkey's default value, read with an empty value name; a missing
        // subkey or value yields null.
        return voiceKey?.GetValue(string.Empty)?.ToString();
    }

    private LocaleTriple<string, string, string> ParseVoiceKey(string keyName)
    {
        var match = voiceKeyPattern.Match(keyName);
        if (!match.Success)
        {
            return null;
        }

        // The triple holds the full key name, which is later used to reopen the subkey, followed
        // by the main and sub language group values.
        return new LocaleTriple<string, string, string>(
            keyName,
            match.Groups[StringResolver.GetString(-1889601853)].Value,
            match.Groups[StringResolver.GetString(-1889601746)]?.Value);
    }
}
