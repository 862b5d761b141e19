namespace GarmeVan.Common.Security
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    using Newtonsoft.Json;

    using GarmeVan.Common.Contracts.Service;

    /// <summary>
    /// <para>Loads defaults for the <see cref="SystemSecuritySettings"/> from file.</para>
    /// <para>Replaces environment variables,</para>
    /// <para>Detects <see cref="DirectoryAccessRight"/> paths and if they expand into different paths depending on x64 or not,
    /// creates copies of those <see cref="DirectoryAccessRight"/> entries
    /// and sets them onto <see cref="Settings"/>.<see cref="SystemSecuritySettings.DirectoryAccessRights"/>.</para>
    /// <para>Checks <see cref="ExecutableAccess"/> entries in <see cref="Settings"/>.<see cref="SystemSecuritySettings.Programs"/>
    /// and removes them if the file does not exist.</para>
    /// </summary>
    public class SystemSecuritySettingsDefaultsLoader
    {
        readonly ImpersonatedUserAccess user;

        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "There is an all access list in code as well, MQTN settings applies that last.")]
        public SystemSecuritySettingsDefaultsLoader(ImpersonatedUserAccess user, JsonSerializer serializer)
        {
            this.user = user;
            this.Settings = SystemSecuritySettings.LoadFromFile(Path.Combine(Directory.GetCurrentDirectory(), SystemConfig.ConfigFolderName, SystemConfig.SystemSecuritySettingsFilename), serializer);

            this.ExpandPrograms();
            this.ExpandDirectoryAccessRights();
            this.UpdateVisibleDrives();
        }

        public SystemSecuritySettings Settings { get; }

        void UpdateVisibleDrives()
        {
            var drives = DriveInfo.GetDrives();

            // disable visible drive if not available
            for (var i = 0; i < 26; i++)
            {
                var name = $"{(char)('A' + i)}:\\";
                var drive = drives.FirstOrDefault(a => a.Name == name);
                this.Settings.VisibleDrives[i] = this.Settings.VisibleDrives[i] && (drive != null && (
                    drive.DriveType == DriveType.Fixed ||
                    drive.DriveType == DriveType.Ram ||
                    drive.DriveType == DriveType.Removable ||
                    drive.DriveType == DriveType.CDRom));
            }
        }

        void ExpandDirectoryAccessRights()
        {
            var list = new List<DirectoryAccessRight>();

            foreach (var entry in this.Settings.DirectoryAccessRights)
            {
                try
                {
                    if (entry.Path.Contains("%Drive%"))
                    {
                        list.AddRange(this.ExpandWithDrives(entry));
                        continue;
                    }

                    var modifyx86 = true;
                    var modifyx64 = Environment.Is64BitOperatingSystem;

                    // preseve entries with a specified bitness
                    if (entry.x64.HasValue)
                    {
                        // do not modify x86 entries
                        if (!entry.x64.Value)
                        {
                            modifyx64 = false;
                        }
                        // nor x64 entries where the system is 64-bit
                        else if (Environment.Is64BitOperatingSystem)
                        {
                            modifyx86 = false;
                        }

                        // or entries which would result in directory inaccessible
                        if (entry.x64.Value && !Environment.Is64BitOperatingSystem)
                        {
                            modifyx64 = false;
                        }
                    }

                    var pathx86 = ExecutablePathResolver.Expand(entry.Path, false, this.user);
                    var pathx64 = ExecutablePathResolver.Expand(entry.Path, true, this.user);

                    if (pathx86 == pathx64)
                    {
                        // unaffacted, skip .. (but 32bit access is not always an alias for 64bit access!!)
                        modifyx86 = true;
                        modifyx64 = false;
                    }

                    if (modifyx86)
                    {
                        var copy = new DirectoryAccessRight(entry);
                        copy.x64 = false;
                        copy.Path = pathx86;
                        list.Add(copy);
                    }

                    if (modifyx64)
                    {
                        var copy = new DirectoryAccessRight(entry);
                        copy.x64 = true;
                        copy.Path = pathx64;
                        list.Add(copy);
                    }
                }
                catch (Exception)
                {
                }
            }

            this.Settings.DirectoryAccessRights = list;
        }

        IEnumerable<DirectoryAccessRight> ExpandWithDrives(DirectoryAccessRight entry)
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    var copy = new DirectoryAccessRight(entry);

                    // this path is resolved in the system security utils
                    copy.Path = entry.Path.Replace("%Drive%", drive.Name).Replace($@"{Path.VolumeSeparatorChar}{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}", $@"{Path.VolumeSeparatorChar}{Path.DirectorySeparatorChar}");
                    yield return copy;
                }
            }
        }

        void ExpandPrograms()
        {
            var list = new List<ExecutableAccess>();

            foreach (var entry in this.Settings.Programs)
            {
                try
                {
                    var modifyx86 = true;
                    var modifyx64 = Environment.Is64BitOperatingSystem;

                    // preseve entries with a specified bitness
                    if (entry.x64.HasValue)
                    {
                        // do not modify x86 entries
                        if (!entry.x64.Value)
                        {
                            modifyx64 = false;
                        }
                        // nor x64 entries where the system is 64-bit
                        else if (Environment.Is64BitOperatingSystem)
                        {
                            modifyx86 = false;
                        }

                        // or entries which would result in directory inaccessible
                        if (entry.x64.Value && !Environment.Is64BitOperatingSystem)
                        {
                            modifyx64 = false;
                        }
                    }

                    var newPathx86 = entry.Path;
                    var newPathx64 = entry.Path;

                    var x86 = modifyx86 && ExecutablePathResolver.TryGetPathToFilename(entry.Name, false, this.user, ref newPathx86);
                    var x64 = modifyx64 && ExecutablePathResolver.TryGetPathToFilename(entry.Name, true, this.user, ref newPathx64);

                    if (x86 || x64)
                    {
                        list.Add(entry);
                    }
                }
                catch (Exception)
                {
                }
            }

            this.Settings.Programs = list;
        }
    }
}
