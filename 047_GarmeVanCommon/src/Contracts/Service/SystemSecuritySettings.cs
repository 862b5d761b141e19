/*
 * Holds a security configuration and moves it between memory and JSON with Newtonsoft.Json.
 * Loading goes from file text to JObject to object, and saving goes from object to JObject to file
 * text, with the caller's JsonSerializer setting the format both ways. Clone copies each list
 * element through that element's own copy constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace GarmeVan.Common.Contracts.Service
{
    public class SystemSecuritySettings
    {
        public string UserDisplayName;
        public string UserPassword;
        /// <summary>
        /// A new instance is Unprotected, which the change calculation treats the same as null
        /// settings.
        /// </summary>
        public SystemSecuritySettingsType Type = SystemSecuritySettingsType.Unprotected;
        public List<RegistryPolicyGroup> RegistryPolicyGroups = new List<RegistryPolicyGroup>();
        public List<ExecutableAccess> Programs = new List<ExecutableAccess>();
        public List<DirectoryAccessRight> DirectoryAccessRights = new List<DirectoryAccessRight>();
        /// <summary>
        /// Starts with 26 false entries; the copy constructor copies exactly this many from the
        /// source.
        /// </summary>
        public bool[] VisibleDrives = new bool[26];

        /// <summary>Settings that protect nothing (the default Type).</summary>
        public static SystemSecuritySettings Unprotected => new SystemSecuritySettings();

        public SystemSecuritySettings() { }
        /// <summary>
        /// Builds new lists and copies each element through its copy constructor, so adding to or
        /// removing from the clone's lists leaves the source untouched; the source's VisibleDrives
        /// must have at least 26 entries.
        /// </summary>
        public SystemSecuritySettings(SystemSecuritySettings other)
        {
            UserDisplayName = other.UserDisplayName;
            UserPassword = other.UserPassword;
            Type = other.Type;
            foreach (RegistryPolicyGroup registryPolicyGroup in other.RegistryPolicyGroups)
            {
                RegistryPolicyGroups.Add(new RegistryPolicyGroup(registryPolicyGroup));
            }
            foreach (ExecutableAccess program in other.Programs)
            {
                Programs.Add(new ExecutableAccess(program));
            }
            foreach (DirectoryAccessRight directoryAccessRight in other.DirectoryAccessRights)
            {
                DirectoryAccessRights.Add(new DirectoryAccessRight(directoryAccessRight));
            }
            for (int i = 0; i < VisibleDrives.Length; i++)
            {
                VisibleDrives[i] = other.VisibleDrives[i];
            }
        }
        public static SystemSecuritySettings LoadFromFile(string filePath, JsonSerializer serializer)
        {
            // File.ReadAllText throws for a missing file, and JObject.Parse throws for text that
            // isn't a JSON object.
            return LoadFromJson(File.ReadAllText(filePath), serializer);
        }
        public static SystemSecuritySettings LoadFromJson(string json, JsonSerializer serializer)
        {
            return LoadFromJson(JObject.Parse(json), serializer);
        }
        public static SystemSecuritySettings LoadFromJson(JObject json, JsonSerializer serializer)
        {
            return json.ToObject<SystemSecuritySettings>(serializer);
        }
        public SystemSecuritySettings Clone()
        {
            return new SystemSecuritySettings(this);
        }
        public void SaveToFile(string filePath, JsonSerializer serializer)
        {
            File.WriteAllText(filePath, SaveToJson(serializer).ToString());
        }
        public JObject SaveToJson(JsonSerializer serializer)
        {
            return JObject.FromObject(this, serializer);
        }
    }
}
