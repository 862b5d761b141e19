/*
 * Computes what differs between two security settings and records it in public added, removed and
 * modified lists, plus an optional drive visibility array. The constructor normalizes both inputs,
 * then runs four independent collectors. Each collector reads one section of the old and new
 * settings and appends to its own fields. Registry policies count only while Enabled and programs
 * only while Denied, so turning either flag off shows up as a removal.
 */
using System.Linq;
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
    public class SystemSecurityChanges
    {
        /// <summary>
        /// Stays null when no drive flag differs; otherwise it holds a copy of the new array.
        /// </summary>
        public bool[] VisibleDrives;
        public List<RegistryPolicy> AddedRegistryPolicies = new List<RegistryPolicy>();
        public List<RegistryPolicy> RemovedRegistryPolicies = new List<RegistryPolicy>();
        public List<ExecutableAccess> AddedPrograms = new List<ExecutableAccess>();
        public List<ExecutableAccess> RemovedPrograms = new List<ExecutableAccess>();
        public List<DirectoryAccessRight> AddedDirectoryAccessRights = new List<DirectoryAccessRight>();
        public List<DirectoryAccessRight> RemovedDirectoryAccessRights = new List<DirectoryAccessRight>();
        /// <summary>
        /// Holds entries from the old settings, because Intersect yields elements of its first
        /// sequence, so their Read, Write and Execute values are the old ones.
        /// </summary>
        public List<DirectoryAccessRight> ModifiedDirectoryAccessRights = new List<DirectoryAccessRight>();

        public SystemSecurityChanges(SystemSecuritySettings oldSettings, SystemSecuritySettings newSettings)
        {
            // A null or Unprotected side becomes default settings with empty lists and 26 false
            // drive flags, so moving to Unprotected lists every enabled policy, denied program and
            // directory right as removed.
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
        private void CollectVisibleDrivesChanges(bool[] currentVisibleDrives, bool[] newVisibleDrives)
        {
            bool hasChanges = false;
            // The comparison runs in the iterator clause with an empty body, and the condition
            // stops at the first difference. Example: old {true, false} and new {true, true}
            // compare index 0 (equal), then index 1 (differs), leaving hasChanges true.
            // newVisibleDrives must be at least as long as currentVisibleDrives.
            for (int index = 0; index < currentVisibleDrives.Length && !hasChanges; hasChanges = currentVisibleDrives[index] != newVisibleDrives[index], index++) ;
            if (hasChanges)
            {
                VisibleDrives = new bool[newVisibleDrives.Length];
                System.Array.Copy(newVisibleDrives, VisibleDrives, newVisibleDrives.Length);
            }
        }
        private void CollectProgramsChanges(List<ExecutableAccess> currentPrograms, List<ExecutableAccess> newPrograms)
        {
            IEnumerable<ExecutableAccess> currentDeniedPrograms = currentPrograms.Where(to => to.Denied);
            IEnumerable<ExecutableAccess> newDeniedPrograms = newPrograms.Where(to => to.Denied);

            // Except yields distinct elements by the comparer and runs lazily, only when the loops
            // below enumerate it.
            IEnumerable<ExecutableAccess> removedDeniedPrograms = currentDeniedPrograms.Except(newDeniedPrograms, new ExecutableAccessComparer());
            IEnumerable<ExecutableAccess> addedDeniedPrograms = newDeniedPrograms.Except(currentDeniedPrograms, new ExecutableAccessComparer());

            foreach (ExecutableAccess program in removedDeniedPrograms)
            {
                RemovedPrograms.Add(program);
            }
            foreach (ExecutableAccess program in addedDeniedPrograms)
            {
                AddedPrograms.Add(program);
            }
        }       
        private void CollectDirectoryAccessRightsChanges(List<DirectoryAccessRight> currentDirectoryAccessRights, List<DirectoryAccessRight> newDirectoryAccessRights)
        {
            // An entry the comparer finds on both sides is neither added nor removed, even when
            // its flags changed; those entries go to the modified list instead.
            IEnumerable<DirectoryAccessRight> removedDirectoryAccessRights = currentDirectoryAccessRights.Except(newDirectoryAccessRights, new DirectoryAccessRightEqualityComparer());
            IEnumerable<DirectoryAccessRight> addedDirectoryAccessRights = newDirectoryAccessRights.Except(currentDirectoryAccessRights, new DirectoryAccessRightEqualityComparer());
            
            // Each shared entry is kept only if the first entry with its Path in each list differs
            // in Read, Write or Execute; First throws if either list has no entry with that Path.
            IEnumerable<DirectoryAccessRight> modifiedDirectoryAccessRights = 
                currentDirectoryAccessRights.Intersect(newDirectoryAccessRights, new DirectoryAccessRightEqualityComparer()).Where(accessRight =>
                  {
                      var currentAccessRights = currentDirectoryAccessRights.First(current => current.Path == accessRight.Path);
                      var newAccessRights = newDirectoryAccessRights.First(next => next.Path == accessRight.Path);
                      return currentAccessRights.Read != newAccessRights.Read || currentAccessRights.Write != newAccessRights.Write || currentAccessRights.Execute != newAccessRights.Execute;
                  }
                );

            foreach (DirectoryAccessRight accessRight in removedDirectoryAccessRights)
            {
                RemovedDirectoryAccessRights.Add(accessRight);
            }
            foreach (DirectoryAccessRight accessRight in addedDirectoryAccessRights)
            {
                AddedDirectoryAccessRights.Add(accessRight);
            }
            foreach (DirectoryAccessRight accessRight in modifiedDirectoryAccessRights)
            {
                ModifiedDirectoryAccessRights.Add(accessRight);
            }
        }        
        private void CollectRegistryPolicyGroupsChanges(List<RegistryPolicyGroup> currentGroups, List<RegistryPolicyGroup> newGroups)
        {
            // Flattens all groups' Policies into one sequence, so moving a policy from one group
            // to another is not a change.
            IEnumerable<RegistryPolicy> currentEnabledRegistryPolicies = currentGroups.SelectMany(to => to.Policies).Where(to => to.Enabled); ;
            IEnumerable<RegistryPolicy> newEnabledRegistryPolicies = newGroups.SelectMany(to => to.Policies).Where(to => to.Enabled);
            IEnumerable<RegistryPolicy> removedEnabledRegistryPolicies = currentEnabledRegistryPolicies.Except(newEnabledRegistryPolicies, new RegistryPolicyEqualityComparer());
            IEnumerable<RegistryPolicy> addedEnabledRegistryPolicies = newEnabledRegistryPolicies.Except(currentEnabledRegistryPolicies, new RegistryPolicyEqualityComparer());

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
