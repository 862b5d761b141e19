/*
 * Runs one repair of the user's profile access through ProfileAccessManager, logging changes as
 * normal audits and issues as errors, and always counts as one progress step.
 */
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Common.Security.Applicators
{
    public class ProfileAccessApplicator : SecurityApplicatorBase
    {
        public override int MaxProgress => 1;
        public override string Category => "ProfileAndSidAccessCheck";

        protected override void OnApplySettings()
        {
            var profilePath = MacroResolver.Expand("%USERPROFILE%", user);
            var result = new ProfileAccessManager().Repair(user.UserSid, profilePath);
            foreach (var change in result.Changes)
            {
                FireAudit(change, AuditType.Normal);
            }
            foreach (var issue in result.Issues)
            {
                FireAudit(issue, AuditType.Error);
            }
            // Progress advances even when issues were reported; an exception from Repair is not
            // caught here.
            currentProgress++;
        }
    }
}
