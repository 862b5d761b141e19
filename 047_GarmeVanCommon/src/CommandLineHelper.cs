/*
 * Reads switches of the form -key or -key:value from the process command line. The first argument
 * starting with the prefix wins, and a missing or unparsable value falls back to the caller's
 * default.
 */
namespace GarmeVan.Common
{
    using System;
    using System.Linq;

    public class CommandLineHelper
    {
        #region methods
        public static bool HasValue(string key)
        {
            // Matches on the prefix without the colon, so key "log" is found for both -log and
            // -log:file.
            return Environment.GetCommandLineArgs().Any(a => a.StartsWith($"{'-'}{key}"));
        }

        public static T GetEnumValue<T>(
            string key,
            T defaultValue = default) where T : struct
        {
            var match = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith($"{'-'}{key}:"));
            if (match == null)
            {
                return defaultValue;
            }

            // Strips "-key:", so for key "mode" the argument "-mode:Debug" leaves "Debug", which
            // the enum parse below matches case-insensitively.
            match = match.Substring($"{'-'}{key}:".Length);

            if (!(Enum.TryParse(match, true, out T value)))
            {
                return defaultValue;
            }

            return value;
        }

        public static string GetStringValue<T>(
            string key,
            string defaultValue = null)
        {
            var match = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith($"{'-'}{key}:"));
            if (match == null)
            {
                return defaultValue;
            }

            match = match.Substring($"{'-'}{key}:".Length);

            return match;
        }

        public static int GetIntValue<T>(
            string key,
            int defaultValue = 0)
        {
            var match = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith($"{'-'}{key}:"));
            if (match == null)
            {
                return defaultValue;
            }

            match = match.Substring($"{'-'}{key}:".Length);

            // Non-numeric text such as "-port:abc" returns the default rather than throwing.
            if (!(int.TryParse(match, out int value)))
            {
                return defaultValue;
            }

            return value;
        }
        #endregion
    }
}
