/*
 * Groups registry policies as one flat list, program access entries, directory access rights and a
 * 26-entry drive flag array, each starting empty or all false.
 */
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
    public class SystemSecuritySettingsBlock
    {
        public List<RegistryPolicy> RegistryPolicies = new List<RegistryPolicy>();
        public List<ExecutableAccess> Programs = new List<ExecutableAccess>();
        public List<DirectoryAccessRight> DirectoryAccessRights = new List<DirectoryAccessRight>();
        public bool[] VisibleDrives = new bool[26];
    }
}
