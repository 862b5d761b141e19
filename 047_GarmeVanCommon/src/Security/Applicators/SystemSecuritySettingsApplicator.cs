using System.Linq;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Common.Security.Applicators
{
    /// <summary>
    /// Applies the difference between the previous and the new security settings of a user (004
    /// GarmeVanServiceUsers): directories, drive visibility and profile access, one applicator after the other,
    /// relaying each applicator's audit with the progress over all of them.
    /// </summary>
    public class SystemSecuritySettingsApplicator
    {
        private readonly SecurityApplicatorBase[] applicators;

        public event AuditEventHandler Audit;

        public SystemSecuritySettingsApplicator(SystemSecuritySettings newSettings, SystemSecuritySettings previousSettings, ImpersonatedUserAccess user)
        {
            var changes = new SystemSecurityChanges(previousSettings, newSettings);
            applicators = new SecurityApplicatorBase[]
            {
                new DirectorySecurityApplicator(),
                new DriveVisibilitySecurityApplicator(),
                new ProfileAccessApplicator()
            };
            foreach (var applicator in applicators)
            {
                applicator.Setup(changes, user);
                applicator.Audit += args => Audit?.Invoke(args);
            }
        }

        public int MaxProgress => applicators.Sum(a => a.MaxProgress);

        public void Apply()
        {
            var maxProgress = MaxProgress;
            var finished = 0;
            foreach (var applicator in applicators)
            {
                applicator.MaxProgressOfAllApplicators = maxProgress;
                applicator.CurrentProgressOfAllFinishedApplicators = finished;
                applicator.ApplySettings();
                finished += applicator.MaxProgress;
            }
        }
    }
}
