/*
 * Launches the programs listed under the Run key of both HKLM and HKCU, reading each hive in its
 * 64-bit and 32-bit registry views. Every string value is collected into name/command pairs.
 * Commands that mention garmeVan.exe are skipped so the shell does not start itself again. Nothing
 * is launched when Windows booted in fail-safe mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Vanara.PInvoke;

namespace GarmeVan.Shell
{
    public static class AutoRunHelper
    {
        static List<KeyValuePair<string, string>> GetAutoRuns(bool isLocalMachine)
        {
            const string startupsKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            var rootKey = isLocalMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
            var result = new List<KeyValuePair<string, string>>();

            // Both views are read because on 64-bit Windows the 32-bit Run entries live under a
            // redirected key. The same name can therefore appear twice, once from each view.
            using (var subKey = RegistryKey.OpenBaseKey(rootKey, RegistryView.Registry64))
            {
                foreach (var i in GetAutoRunsFromSpecificSubKey(subKey, startupsKeyPath))
                {
                    result.Add(i);
                }
            }

            using (var subKey = RegistryKey.OpenBaseKey(rootKey, RegistryView.Registry32))
            {
                foreach (var i in GetAutoRunsFromSpecificSubKey(subKey, startupsKeyPath))
                {
                    result.Add(i);
                }
            }

            return result;
        }

        static Dictionary<string, string> GetAutoRunsFromSpecificSubKey(RegistryKey startupKey,
            string specificSubKeyName)
        {
            // Missing keys produce an empty dictionary instead of null, so callers can always
            // enumerate the result.
            if (startupKey == null)
            {
                return new Dictionary<string, string>();
            }

            using (var runKey = startupKey.OpenSubKey(specificSubKeyName))
            {
                if (runKey == null)
                {
                    return new Dictionary<string, string>();
                }
                return GetAutoRunsNamesWithItsExecutablePath(runKey.GetValueNames(), runKey);
            }
        }

        static Dictionary<string, string> GetAutoRunsNamesWithItsExecutablePath(string[] runKeyValueNames,
            RegistryKey startupKey)
        {
            if (startupKey == null || runKeyValueNames == null)
            {
                return new Dictionary<string, string>();
            }

            // Only REG_SZ values are kept, so REG_EXPAND_SZ or binary entries are silently
            // skipped. Value names are unique within one key, so ToDictionary cannot meet a
            // duplicate key here.
            return runKeyValueNames.Where(valueName => startupKey.GetValueKind(valueName) == RegistryValueKind.String)
                .ToDictionary(valueName => valueName,
                    valueName =>
                    {
                        var value = startupKey.GetValue(valueName);
                        return value == null ? string.Empty : (string)value;
                    });
        }

        static void StartProcess(string path)
        {
            // The registry value is handed over as read, without expanding or splitting it.
            Kernel32.CreateProcess(path);
        }

        public static bool Run()
        {

		// SM_CLEANBOOT is 0 on a normal boot and nonzero in fail-safe mode. In fail-safe mode
		// nothing is started and the method returns false.
		if (User32.GetSystemMetrics(Vanara.PInvoke.User32.SystemMetric.SM_CLEANBOOT) == 0)
				{
					// Union drops only pairs equal in both name and command. An entry with the
					// same name but a different command in another hive or view is started twice.
					var autoRuns = GetAutoRuns(true).Union(GetAutoRuns(false));
					foreach (var autorun in autoRuns)
					{
						var path = autorun.Value;
						if (String.IsNullOrEmpty(path))
							continue;

						// The comparison is case-insensitive and matches anywhere in the command,
						// including arguments.
						if (!path.ToLower().Contains("garmeVan.exe".ToLower()))
							AutoRunHelper.StartProcess(path);
					}

					return true;
				}
			return false;
        }
    }
}
