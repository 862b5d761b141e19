using System;
using System.Collections;
using System.Collections.Generic;

namespace GarmeVan.Common.Shell
{
    /// <summary>
    /// Keeps the process environment as it was when created: variables set or changed while the
    /// explorer shell is being started are put back on dispose.
    /// </summary>
    public sealed class TempEnvironmentVariable : IDisposable
    {
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public TempEnvironmentVariable()
        {
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
                saved[(string)entry.Key] = (string)entry.Value;
        }

        public void Dispose()
        {
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
                if (!saved.ContainsKey((string)entry.Key))
                    Environment.SetEnvironmentVariable((string)entry.Key, null);
            foreach (var pair in saved)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        }
    }
}
