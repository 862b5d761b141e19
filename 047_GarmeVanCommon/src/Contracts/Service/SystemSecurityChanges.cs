using System.Linq;
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
    public class SystemSecurityChanges
    {
        public bool[] VisibleDrives;
        public List<RegistryPolicy> AddedRegistryPolicies = new List<RegistryPolicy>();
        public List<RegistryPolicy> RemovedRegistryPolicies = new List<RegistryPolicy>();
        public List<ExecutableAccess> AddedPrograms = new List<ExecutableAccess>();
        public List<ExecutableAccess> RemovedPrograms = new List<ExecutableAccess>();
        public List<DirectoryAccessRight> AddedDirectoryAccessRights = new List<DirectoryAccessRight>();
        public List<DirectoryAccessRight> RemovedDirectoryAccessRights = new List<DirectoryAccessRight>();
        public List<DirectoryAccessRight> ModifiedDirectoryAccessRights = new List<DirectoryAccessRight>();

        public SystemSecurityChanges(SystemSecuritySettings oldSettings, SystemSecuritySettings newSettings)
        {
            if (newSettings == null || newSettings.Type == SystemSecuritySettingsType.Unprotected)
            {
                newSettings = new SystemSecuritySettings();
            }
            if (oldSettings == null || oldSettings.Type == SystemSecuritySettingsType.Unprotected)
            {
                oldSettings = new SystemSecuritySettings();
            }
            CollectRegistryPolicyGroupsChanges(oldSettings.RegistryPolicyGroups, newSettings.RegistryPolicyGroups);
            CollectDirectoryAccessRightsChanges(oldSettings.DirectoryAccessRights, newSettings.DirectoryAccessRights);
            CollectProgramsChanges(oldSettings.Programs, newSettings.Programs);
            CollectVisibleDrivesChanges(oldSettings.VisibleDrives, newSettings.VisibleDrives);
        }
        private void CollectVisibleDrivesChanges(bool[] a, bool[] b)
        {
            bool hasChanges = false;
            for (int index = 0; index < a.Length && !hasChanges; hasChanges = a[index] != b[index], index++) ;
            if (hasChanges)
            {
                VisibleDrives = new bool[b.Length];
                System.Array.Copy(b, VisibleDrives, b.Length);
            }
        }
        private void CollectProgramsChanges(List<ExecutableAccess> a, List<ExecutableAccess> b)
        {
            IEnumerable<ExecutableAccess> currentDeniedPrograms = a.Where(to => to.Denied);
            IEnumerable<ExecutableAccess> newDeniedPrograms = b.Where(to => to.Denied);

            IEnumerable<ExecutableAccess> removedDeniedPrograms = currentDeniedPrograms.Except(newDeniedPrograms, new ExecutableAccessComparer());
            IEnumerable<ExecutableAccess> addedDeniedPrograms = newDeniedPrograms.Except(currentDeniedPrograms, new ExecutableAccessComparer());

            foreach (ExecutableAccess to in removedDeniedPrograms)
            {
                RemovedPrograms.Add(to);
            }
            foreach (ExecutableAccess to in addedDeniedPrograms)
            {
                AddedPrograms.Add(to);
            }
        }       
        private void CollectDirectoryAccessRightsChanges(List<DirectoryAccessRight> a, List<DirectoryAccessRight> b)
        {
            IEnumerable<DirectoryAccessRight> removedDirectoryAccessRights = a.Except(b, new DirectoryAccessRightEqualityComparer());
            IEnumerable<DirectoryAccessRight> addedDirectoryAccessRights = b.Except(a, new DirectoryAccessRightEqualityComparer());
            
            IEnumerable<DirectoryAccessRight> modifiedDirectoryAccessRights = 
                a.Intersect(b, new DirectoryAccessRightEqualityComparer()).Where(accessRight =>
                  {
                      var currentAccessRights = a.First(current => current.Path == accessRight.Path);
                      var newAccessRights = b.First(next => next.Path == accessRight.Path);
                      return currentAccessRights.Read != newAccessRights.Read || currentAccessRights.Write != newAccessRights.Write || currentAccessRights.Execute != newAccessRights.Execute;
                  }
                );

            foreach (DirectoryAccessRight ar in removedDirectoryAccessRights)
            {
                RemovedDirectoryAccessRights.Add(ar);
            }
            foreach (DirectoryAccessRight ar in addedDirectoryAccessRights)
            {
                AddedDirectoryAccessRights.Add(ar);
            }
            foreach (DirectoryAccessRight ar in modifiedDirectoryAccessRights)
            {
                ModifiedDirectoryAccessRights.Add(ar);
            }
        }        
        private void CollectRegistryPolicyGroupsChanges(List<RegistryPolicyGroup> a, List<RegistryPolicyGroup> b)
        {
            IEnumerable<RegistryPolicy> enabledRegistryPolicies1 = a.SelectMany(to => to.Policies).Where(add => add.Enabled); ;
            IEnumerable<RegistryPolicy> enabledRegistryPolicies2 = b.SelectMany(to => to.Policies).Where(to => to.Enabled);
            IEnumerable<RegistryPolicy> removedEnabledRegistryPolicies = enabledRegistryPolicies1.Except(enabledRegistryPolicies2, new RegistryPolicyEqualityComparer());
            IEnumerable<RegistryPolicy> addedEnabledRegistryPolicies = enabledRegistryPolicies2.Except(enabledRegistryPolicies1, new RegistryPolicyEqualityComparer());

            foreach (RegistryPolicy registryPolicy in removedEnabledRegistryPolicies)
            {
                RemovedRegistryPolicies.Add(registryPolicy);
            }
            foreach (RegistryPolicy registryPolicy in addedEnabledRegistryPolicies)
            {
                AddedRegistryPolicies.Add(registryPolicy);
            }
        }        
    }
}
