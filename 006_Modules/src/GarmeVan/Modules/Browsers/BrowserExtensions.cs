/*
 * Keeps a lock-guarded list of browser extensions, fills it from the installation's "Extensions"
 * folder and reads native messaging host manifest paths from the machine registry. An extension is
 * identified by Id, or by Directory when its Id is null, so adding one replaces any earlier entry
 * with the same identity.
 */
using Microsoft.Win32;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Environment;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarmeVan.Modules.Browsers
{
    public class BrowserExtensions : IBrowserExtensions
    {
        private readonly IEnvironment environment;
        private readonly List<BrowserExtension> extensions = new();
        private readonly object lck = new();

        public BrowserExtensions(IEnvironment environment)
        {
            this.environment = environment;
        }

        public BrowserExtension[] All
        {
            get
            {
                lock (lck)
                    return extensions.ToArray();
            }
        }

        public string GetNativeMessagingHostManifestFileLocation(string application)
        {
            // RegistryView.Default uses the registry view that matches the process bitness.
            using var registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            using var key = registry.OpenSubKey(StringResolver.GetString(-1889606580) + application);
            if (key == null)
                throw new InvalidOperationException(StringResolver.GetString(-1889606465) + application + StringResolver.GetString(-1889606424));
            // Reads the key's unnamed default value; the cast throws if that value is not a
            // string.
            return (string)key.GetValue(string.Empty);
        }

        public void AddExtension(BrowserExtension extension)
        {
            lock (lck)
            {
                // An unset Origin is treated as a user extension.
                if (extension.Origin == default(ExtensionOrigin)) extension.Origin = ExtensionOrigin.User;
                // The nested lock in RemoveExtension is taken again by the same thread, so removal
                // and insertion happen as one step.
                RemoveExtension(extension);
                extensions.Add(extension);
            }
        }

        public void AddSystemExtensions()
        {
            string directory = Path.Combine(environment.GetWellKnownVariable(WellKnownEnvironmentVariables.InstallationDirectory).ToString(), "Extensions");
            if (!Directory.Exists(directory))
                return;

            // Each subfolder becomes an extension with only Directory set, so its Id stays null
            // and duplicates are matched by folder.
            foreach (string extensionDirectory in Directory.GetDirectories(directory))
                AddExtension(new BrowserExtension { Directory = extensionDirectory });
        }

        public void RemoveExtension(BrowserExtension extension)
        {
            // If the given extension has no Id, entries with the same Directory are removed;
            // otherwise entries with the same Id are removed, e.g. Id "x" removes every "x" in any
            // folder.
            lock (lck)
                extensions.RemoveAll(a => extension.Id == null ? a.Directory == extension.Directory : a.Id == extension.Id);
        }

        public void ClearExtensions()
        {
            // Removes every entry, including those added from the installation folder.
            lock (lck)
                extensions.Clear();
        }
    }
}
