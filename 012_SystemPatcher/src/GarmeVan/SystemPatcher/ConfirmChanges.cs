/*
 * Builds a read-only, localised summary of what applying the requested settings would change, and
 * shows it in a Yes/No dialog. The constructor reads the current security settings from the users
 * service, diffs them against the requested ones with SystemSecurityChanges, and writes each kind
 * of difference as a heading plus one line per item. HasChanges, fixed at construction, tells the
 * caller whether anything was listed, and the Yes and No buttons set the dialog result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.StringTable;
using GarmeVan.Common.User;

namespace GarmeVan.SystemPatcher
{
    public sealed class ConfirmChanges : Form
    {
        /// <summary>
        /// Requested changes: UserDisplayName and NewUserPassword drive the account lines, and
        /// Settings is the target side of the security diff.
        /// </summary>
        private readonly ApplyProgress.ApplySettings applySettings;
        private readonly IGarmeVanServiceSystem garmeVanServiceSystem;
        private readonly IGarmeVanServiceUsers garmeVanServiceUsers;
        private readonly IGarmeVanServiceLogger garmeVanServiceLogger;
        private readonly StringTable stringTable;
        /// <summary>
        /// Computed once in the constructor from the generated change text, before any fallback
        /// message replaces it.
        /// </summary>
        private readonly bool hasChanges;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbl_Question;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btn_Yes;
        private System.Windows.Forms.Button btn_No;
        private System.Windows.Forms.TextBox tb_ChangedDetails;

        public ConfirmChanges(ApplyProgress.ApplySettings settings,
            IGarmeVanServiceSystem garmeVanServiceSystem,
            IGarmeVanServiceUsers garmeVanServiceUsers,
            IGarmeVanServiceLogger garmeVanServiceLogger,
            StringTable stringTable)
        {
            applySettings = settings;
            this.garmeVanServiceSystem = garmeVanServiceSystem;
            this.garmeVanServiceUsers = garmeVanServiceUsers;
            this.garmeVanServiceLogger = garmeVanServiceLogger;
            this.stringTable = stringTable;

            InitializeComponent();
            // Must run after InitializeComponent, because it walks the controls that method
            // creates.
            ControlTranslator.Translate(this, stringTable);

            tb_ChangedDetails.Text = GetProposedChanges();
            // Taken before the fallback text below, so that message never counts as a change.
            hasChanges = !string.IsNullOrEmpty(tb_ChangedDetails.Text);

            if (!HasChanges)
            {
                // When nothing differs, the box shows the string table entry under this key
                // instead of staying empty.
                tb_ChangedDetails.Text = stringTable.GetString("CurrentUserIsNoAdmin");
            }
        }

        public bool HasChanges
        {
            get
            {
                return hasChanges;
            }
        }

        /// <summary>
        /// Account lines come first, then registry policies, directory rights, program access and
        /// drive visibility, in that order. The whole text is trimmed, so an empty result means no
        /// change at all. For example, with only a new password it yields the ChangePassword line,
        /// a blank line and the DesireToContinue prompt.
        /// </summary>
        private string GetProposedChanges()
        {
            var changes = new StringWriter();
            if (applySettings.UserDisplayName != null)
            {
                changes.WriteLine(stringTable.GetString("State_ApplySettings_RenameUser"));
            }
            if (applySettings.NewUserPassword != null)
            {
                changes.WriteLine(stringTable.GetString("State_ApplySettings_ChangePassword"));
            }
            // Separates the account lines from the security sections; if nothing comes before it,
            // the Trim below drops it.
            changes.WriteLine();

            // Current settings go first and requested settings second, so "added" means present
            // only in the request.
            var systemSecurityChanges = new SystemSecurityChanges(GetCurrentSettings(), applySettings.Settings);
            WriteChangedRegistryPolicies(systemSecurityChanges, changes);
            WriteChangedDirectoryPermissions(systemSecurityChanges, changes);
            WriteChangedProgramAccess(systemSecurityChanges, changes);
            WriteChangedDriveVisibilities(systemSecurityChanges, changes);

            var trimmedText = changes.ToString().Trim();
            if (string.IsNullOrEmpty(trimmedText))
            {
                return trimmedText;
            }
            return trimmedText + Environment.NewLine + Environment.NewLine + stringTable.GetString("DesireToContinue");
        }

        /// <summary>
        /// Writes a single heading when VisibleDrives is non-null, with no per-drive list.
        /// </summary>
        private void WriteChangedDriveVisibilities(SystemSecurityChanges systemSecurityChanges, StringWriter changes)
        {
            if (systemSecurityChanges.VisibleDrives != null)
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_VisibilityDriveDone"));
            }
        }

        /// <summary>
        /// Removed programs are listed before added ones. Each entry shows its Path, or its Name
        /// when the Path is null or empty.
        /// </summary>
        private void WriteChangedProgramAccess(SystemSecurityChanges systemSecurityChanges, StringWriter changes)
        {
            if (ListChecks.HasItems(systemSecurityChanges.RemovedPrograms))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_PublicAccessProgramsRemoved"));
                foreach (var executableAccess in systemSecurityChanges.RemovedPrograms)
                {
                    changes.WriteLine(" - " + (string.IsNullOrEmpty(executableAccess.Path) ? executableAccess.Name : executableAccess.Path));
                }
                changes.WriteLine();
            }
            if (ListChecks.HasItems(systemSecurityChanges.AddedPrograms))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_PublicAccessProgramsAdded"));
                foreach (var executableAccess in systemSecurityChanges.AddedPrograms)
                {
                    changes.WriteLine(" + " + (string.IsNullOrEmpty(executableAccess.Path) ? executableAccess.Name : executableAccess.Path));
                }
                changes.WriteLine();
            }
        }

        /// <summary>
        /// Writes up to three groups (removed, added, modified), each one a heading, one path per
        /// line and a closing blank line. Empty groups are skipped.
        /// </summary>
        private void WriteChangedDirectoryPermissions(SystemSecurityChanges systemSecurityChanges, StringWriter changes)
        {
            if (ListChecks.HasItems(systemSecurityChanges.RemovedDirectoryAccessRights))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_PublicAccessRightsRemoved"));
                foreach (var directoryAccessRight in systemSecurityChanges.RemovedDirectoryAccessRights)
                {
                    changes.WriteLine(" - " + directoryAccessRight.Path);
                }
                changes.WriteLine();
            }
            if (ListChecks.HasItems(systemSecurityChanges.AddedDirectoryAccessRights))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_PublicAccessRightsAdded"));
                foreach (var directoryAccessRight in systemSecurityChanges.AddedDirectoryAccessRights)
                {
                    changes.WriteLine(" + " + directoryAccessRight.Path);
                }
                changes.WriteLine();
            }
            if (ListChecks.HasItems(systemSecurityChanges.ModifiedDirectoryAccessRights))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_PublicAccessRightsChanged"));
                foreach (var directoryAccessRight in systemSecurityChanges.ModifiedDirectoryAccessRights)
                {
                    changes.WriteLine(" - " + directoryAccessRight.Path);
                }
                changes.WriteLine();
            }
        }

        /// <summary>
        /// Policies are listed by their translated display name, looked up through NameStringId,
        /// not by registry key.
        /// </summary>
        private void WriteChangedRegistryPolicies(SystemSecurityChanges systemSecurityChanges, StringWriter changes)
        {
            if (ListChecks.HasItems(systemSecurityChanges.RemovedRegistryPolicies))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_GroupPolicyRemoved"));
                foreach (var registryPolicy in systemSecurityChanges.RemovedRegistryPolicies)
                {
                    changes.WriteLine(" - " + stringTable.GetString(registryPolicy.NameStringId));
                }
                changes.WriteLine();
            }
            if (ListChecks.HasItems(systemSecurityChanges.AddedRegistryPolicies))
            {
                changes.WriteLine(stringTable.GetString("State_Settings_Applying_GroupPolicyApplied"));
                foreach (var registryPolicy in systemSecurityChanges.AddedRegistryPolicies)
                {
                    changes.WriteLine(" + " + stringTable.GetString(registryPolicy.NameStringId));
                }
                changes.WriteLine();
            }
        }

        /// <summary>
        /// Runs the async lookup on the thread pool so its continuations never need the UI thread
        /// that GetResult blocks; the dialog stays frozen until it returns.
        /// </summary>
        private SystemSecuritySettings GetCurrentSettings()
        {
            return Task.Run(() => GetCurrentSettingsAsync()).GetAwaiter().GetResult();
        }

        private async Task<SystemSecuritySettings> GetCurrentSettingsAsync()
        {
            var userCredentials = garmeVanServiceSystem.GarmeVanUserCredentials;
            try
            {
                // A null reply is turned into empty settings, so the diff always has a current
                // side.
                return await garmeVanServiceUsers.GetSystemSecuritySettings(userCredentials).ConfigureAwait(false) ?? new SystemSecuritySettings();
            }
            catch
            {
                // Any failure to read the current state is swallowed, and the diff is then taken
                // against default settings.
                return new SystemSecuritySettings();
            }
        }

        /// <summary>
        /// Frees the designer's component container, when one was created, along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmChanges));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbl_Question = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btn_Yes = new System.Windows.Forms.Button();
            this.btn_No = new System.Windows.Forms.Button();
            this.tb_ChangedDetails = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lbl_Question);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 303);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(423, 30);
            this.panel1.TabIndex = 0;
            // 
            // lbl_Question
            // 
            this.lbl_Question.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_Question.Location = new System.Drawing.Point(0, 0);
            this.lbl_Question.Name = "lbl_Question";
            this.lbl_Question.Size = new System.Drawing.Size(254, 30);
            this.lbl_Question.TabIndex = 1;
            this.lbl_Question.Text = "Do you want to continue?";
            this.lbl_Question.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btn_Yes);
            this.panel2.Controls.Add(this.btn_No);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(254, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(169, 30);
            this.panel2.TabIndex = 0;
            // 
            // btn_Yes
            // 
            this.btn_Yes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btn_Yes.Location = new System.Drawing.Point(6, 4);
            this.btn_Yes.Name = "btn_Yes";
            this.btn_Yes.Size = new System.Drawing.Size(75, 23);
            this.btn_Yes.TabIndex = 1;
            this.btn_Yes.Text = "_Yes";
            this.btn_Yes.UseVisualStyleBackColor = true;
            // 
            // btn_No
            // 
            this.btn_No.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_No.Location = new System.Drawing.Point(87, 4);
            this.btn_No.Name = "btn_No";
            this.btn_No.Size = new System.Drawing.Size(75, 23);
            this.btn_No.TabIndex = 0;
            this.btn_No.Text = "_No";
            this.btn_No.UseVisualStyleBackColor = true;
            // 
            // tb_ChangedDetails
            // 
            this.tb_ChangedDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_ChangedDetails.Location = new System.Drawing.Point(0, 0);
            this.tb_ChangedDetails.Multiline = true;
            this.tb_ChangedDetails.Name = "tb_ChangedDetails";
            this.tb_ChangedDetails.ReadOnly = true;
            this.tb_ChangedDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tb_ChangedDetails.Size = new System.Drawing.Size(423, 303);
            this.tb_ChangedDetails.TabIndex = 1;
            this.tb_ChangedDetails.WordWrap = false;
            // 
            // ConfirmChanges
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 333);
            this.Controls.Add(this.tb_ChangedDetails);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfirmChanges";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Confirm Changes";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
