/*
 * Hides drives from Explorer for the user by writing a bitmask to the NoViewOnDrive policy value
 * in the user's registry; nothing happens when VisibleDrives is null.
 */
using Microsoft.Win32;

namespace GarmeVan.Common.Security.Applicators
{
    public class DriveVisibilitySecurityApplicator : SecurityApplicatorBase
    {
        public override string Category => "Drives";
        public override int MaxProgress => changes.VisibleDrives != null ? 1 : 0;

        protected override void OnApplySettings()
        {
            if (MaxProgress == 0)
                return;

            using (var rootKey = user.UserRegistry.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer"))
            {
                // If the key cannot be created, the method returns without progress or audit.
                if (rootKey == null)
                    return;
                var flags = 0;
                // Bit c stands for the letter A plus c, and a set bit hides that drive. With all
                // drives visible except C and D, flags is 4 | 8 = 12. VisibleDrives needs at least
                // 26 entries.
                for (var c = 0; c < 26; ++c)
                {
                    if (changes.VisibleDrives[c]) continue;
                    flags |= 1 << c;
                }
                rootKey.SetValue("NoViewOnDrive", flags, RegistryValueKind.DWord);
            }

            currentProgress++;
            FireAudit("Drive visibility set", AuditType.Normal);
        }
    }
}
