/*
 * A Windows Forms dialog that checks the current GarmeVan user when it loads, offers repair
 * dialogs if the checks fail, and then preselects one of three protection options based on the
 * settings currently applied. While those checks run, the form is disabled, so OK cannot be
 * pressed before an option is chosen. The field profileAccessResult is set during loading and read
 * later, when OK is pressed, to pass a profile path to the customization form. When OK is pressed,
 * the custom option hides this form and opens a customization form. The other two options build
 * the settings to apply (defaults fetched from the users service, or the unprotected preset) and
 * start an apply step, and this form closes if that step reports OK.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.StringTable;
using GarmeVan.Common.User;

namespace GarmeVan.SystemPatcher
{
    /// <summary>
    /// Main dialog.
    /// </summary>
    [SuppressMessage("Usage", "PC003:Native API not available in UWP", Justification = "* DESKTOP ONLY *")]
    public sealed class Main : Form
    {
        /// <summary>
        /// System access.
        /// </summary>
        private readonly IGarmeVanServiceSystem garmeVanServiceSystem;

        /// <summary>
        /// Users access.
        /// </summary>
        private readonly IGarmeVanServiceUsers garmeVanServiceUsers;

        /// <summary>
        /// Application entries access.
        /// </summary>
        private readonly IGarmeVanServiceApplicationEntry garmeVanServiceApplicationEntry;

        /// <summary>
        /// Access to the logger.
        /// </summary>
        private readonly IGarmeVanServiceLogger garmeVanServiceLogger;

        /// <summary>
        /// String table.
        /// </summary>
        private readonly StringTable stringTable;

        /// <summary>
        /// Result of the profile access verification.
        /// </summary>
        private ProfileAccessResult profileAccessResult;

        /// <summary>
        /// Designer components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Standard settings option.
        /// </summary>
        private RadioButton rbStandard;

        /// <summary>
        /// No protection option.
        /// </summary>
        private RadioButton rbNone;

        /// <summary>
        /// Custom settings option.
        /// </summary>
        private RadioButton rbCustom;

        /// <summary>
        /// Description of the standard option.
        /// </summary>
        private Label lblStandard;

        /// <summary>
        /// Confirmation button.
        /// </summary>
        private Button btnCustomize;

        /// <summary>
        /// Cancel button.
        /// </summary>
        private Button btnCancel;

        /// <summary>
        /// Description of the no protection option.
        /// </summary>
        private Label lblNone;

        /// <summary>
        /// Description of the custom option.
        /// </summary>
        private Label lblCustom;

        /// <summary>
        /// Creates a new instance of the <see cref="Main"/> class.
        /// </summary>
        /// <param name="garmeVanServiceSystem">System access.</param>
        /// <param name="garmeVanServiceUsers">Users access.</param>
        /// <param name="garmeVanServiceApplicationEntry">Application entries access.</param>
        /// <param name="garmeVanServiceLogger">Access to the logger.</param>
        /// <param name="stringTable">String table.</param>
        [SuppressMessage("Minor Code Smell", "S107:Methods should not have too many parameters", Justification = "Correctness is more important.")]
        public Main(IGarmeVanServiceSystem garmeVanServiceSystem, IGarmeVanServiceUsers garmeVanServiceUsers, IGarmeVanServiceApplicationEntry garmeVanServiceApplicationEntry, IGarmeVanServiceLogger garmeVanServiceLogger, StringTable stringTable)
        {
            this.garmeVanServiceSystem = garmeVanServiceSystem;
            this.garmeVanServiceUsers = garmeVanServiceUsers;
            this.garmeVanServiceApplicationEntry = garmeVanServiceApplicationEntry;
            this.garmeVanServiceLogger = garmeVanServiceLogger;
            this.stringTable = stringTable;

            // InitializeComponent creates the controls, so it has to run before the form is passed
            // to ControlTranslator.Translate together with the string table.
            InitializeComponent();
            ControlTranslator.Translate(this, stringTable);
        }

        /// <summary>
        /// Cancel was pressed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // In InitializeComponent the button's DialogResult is also set to Cancel.
            Close();
        }

        /// <summary>
        /// Load event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        [SuppressMessage("Minor Bug", "S3168:\"async\" methods should not return \"void\"", Justification = "See: https://github.com/microsoft/vs-threading/blob/master/doc/async_void.md")]
        private async void Main_Load(object sender, EventArgs e)
        {
            // Each early exit below closes the form and returns without re-enabling it, so only a
            // load that passes every check reaches the line that sets Enabled back to true.
            Enabled = false;

            UserCredentials credentials = garmeVanServiceSystem.GarmeVanUserCredentials;
            // If the credentials are null, the check short-circuits before UserExists is called.
            // ConfigureAwait(true) brings each continuation back to the UI thread, which the
            // message boxes, dialogs and radio buttons that follow require.
            if (credentials == null || !await garmeVanServiceUsers.UserExists(credentials).ConfigureAwait(continueOnCapturedContext: true))
            {
                garmeVanServiceLogger.Error("Program ini hanya dapat dijalankan oleh pengguna GarmeVan.", nameof(Main));
                _ = MessageBox.Show(stringTable.GetString("obrigatorio.garmevan"), stringTable.GetString("text.atencao"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            try
            {
                // An exception is turned into an invalid result that cannot be repaired. A service
                // failure therefore takes the same dialog path as a failed verification.
                profileAccessResult = await garmeVanServiceUsers.VerifyProfileAccess(credentials).ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                garmeVanServiceLogger.Error($"SystemPatcher: VerifyProfileAccess failed: '{ex}'.", nameof(Main));
                profileAccessResult = ExceptionToProfileAccessResult(ex);
            }

            // Only an invalid result shows the dialog. Cancel closes the form. Any other answer
            // without a repair request continues loading, and the invalid result is kept in
            // profileAccessResult.
            if (!profileAccessResult.Valid)
            {
                using ProfileAccessResultForm dialog = new ProfileAccessResultForm(profileAccessResult, stringTable);
                if (dialog.ShowDialog(this) == DialogResult.Cancel)
                {
                    Close();
                    return;
                }

                // The repair result replaces profileAccessResult, so its ProfilePath is the one
                // later passed to the customization form.
                if (dialog.RepairRequested)
                {
                    try
                    {
                        profileAccessResult = await garmeVanServiceUsers.RepairProfileAccess(credentials).ConfigureAwait(continueOnCapturedContext: true);
                    }
                    catch (Exception ex)
                    {
                        garmeVanServiceLogger.Error($"SystemPatcher: RepairProfileAccess failed: '{ex}'.", nameof(Main));
                        profileAccessResult = ExceptionToProfileAccessResult(ex);
                    }

                    // A failed repair, whether from an invalid result or an exception, shows its
                    // issues and then closes the form. A successful repair shows its result once
                    // and loading continues.
                    if (!profileAccessResult.Valid)
                    {
                        using ProfileAccessResultForm repairFailedDialog = new ProfileAccessResultForm(profileAccessResult, stringTable);
                        _ = repairFailedDialog.ShowDialog(this);
                        Close();
                        return;
                    }

                    using ProfileAccessResultForm repairedDialog = new ProfileAccessResultForm(profileAccessResult, stringTable);
                    _ = repairedDialog.ShowDialog(this);
                }
            }

            // Credential verification runs after the profile steps. An invalid result opens
            // FixBadCredentials with the same credentials, and any answer other than OK closes the
            // form.
            CredentialsVerificationResult result = await garmeVanServiceUsers.VerifyCredentials(credentials).ConfigureAwait(continueOnCapturedContext: true);
            if (!result.Valid)
            {
                // The null-coalescing operator writes the literal text null into the log when no
                // reason is given.
                garmeVanServiceLogger.Error("SystemPatcher: VerifyCredentials indicates our local user is not valid on GarmeVan users, attempting to repair... (InvalidReason: " + $"{result.InvalidReason ?? "null"}" + ")", nameof(Main));

                using FixBadCredentials fixBadCredentials = new FixBadCredentials(garmeVanServiceUsers, garmeVanServiceLogger, stringTable);
                fixBadCredentials.UserCredentials = credentials;
                if (fixBadCredentials.ShowDialog(this) != DialogResult.OK)
                {
                    Close();
                    return;
                }
            }

            // GetCurrentSystemSecuritySettingsAsync falls back to the unprotected preset instead
            // of throwing, so a failed query preselects None. Any type other than Customized or
            // Unprotected selects Standard.
            SystemSecuritySettingsType type = (await GetCurrentSystemSecuritySettingsAsync().ConfigureAwait(continueOnCapturedContext: true)).Type;
            switch (type)
            {
                case SystemSecuritySettingsType.Customized:
                    rbCustom.Checked = true;
                    break;
                case SystemSecuritySettingsType.Unprotected:
                    rbNone.Checked = true;
                    break;
                default:
                    rbStandard.Checked = true;
                    break;
            }

            Enabled = true;
        }

        /// <summary>
        /// Converts an <see cref="Exception"/> to a <see cref="ProfileAccessResult"/>.
        /// </summary>
        /// <param name="ex">Reported exception.</param>
        /// <returns>Result.</returns>
        private static ProfileAccessResult ExceptionToProfileAccessResult(Exception ex)
        {
            // For example, an exception whose Message is "timeout" gives Valid false, CanRepair
            // false, and one issue made of the fixed prefix followed by "timeout".
            ProfileAccessResult profileAccessResult = new ProfileAccessResult { Valid = false, CanRepair = false };
            profileAccessResult.Issues.Add("Kesalahan tak terduga terjadi... " + ex.Message);

            return profileAccessResult;
        }

        /// <summary>
        /// Gets the currently applied system security settings.
        /// </summary>
        private async Task<SystemSecuritySettings> GetCurrentSystemSecuritySettingsAsync()
        {
            // If the credentials are missing, the unprotected preset is returned without calling
            // the service. The same preset is returned, after logging, when the service throws.
            UserCredentials credentials = garmeVanServiceSystem.GarmeVanUserCredentials;
            if (credentials != null)
            {
                garmeVanServiceLogger.Info("SystemPatcher: GarmeVanUserCredentials: " + $"{credentials}", nameof(Main));
            }
            else
            {
                garmeVanServiceLogger.Error("SystemPatcher: GarmeVanUserCredentials not set.", nameof(Main));
                return SystemSecuritySettings.Unprotected;
            }

            garmeVanServiceLogger.Info("SystemPatcher: GetPatcherSettings: " + $"{credentials}", nameof(Main));

            try
            {
                return await garmeVanServiceUsers.GetSystemSecuritySettings(credentials).ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception ex)
            {
                garmeVanServiceLogger.Error("SystemPatcher: Exception during GetPatcherSettings: " + $"{credentials}: '{ex}'", nameof(Main));
                return SystemSecuritySettings.Unprotected;
            }
        }

        /// <summary>
        /// Gets the default system security settings, running the query on the thread pool.
        /// </summary>
        private SystemSecuritySettings GetDefaultSystemSecuritySettings()
        {
            // Task.Run runs the async query on a thread-pool thread, where there is no UI
            // synchronization context. While GetResult blocks the UI thread, the continuations
            // inside the query therefore do not wait for it. GetAwaiter().GetResult rethrows the
            // service's own exception instead of an AggregateException, so the caller's message
            // box shows that exception's message.
            return Task.Run<SystemSecuritySettings>(GetDefaultSystemSecuritySettingsAsync).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the default system security settings.
        /// </summary>
        private async Task<SystemSecuritySettings> GetDefaultSystemSecuritySettingsAsync()
        {
            // Unlike the query for the current settings, null credentials are only logged here and
            // are still passed to the service.
            UserCredentials credentials = garmeVanServiceSystem.GarmeVanUserCredentials;
            if (credentials != null)
            {
                garmeVanServiceLogger.Info("SystemPatcher: GarmeVanUserCredentials: " + $"{credentials}", nameof(Main));
            }
            else
            {
                garmeVanServiceLogger.Error("SystemPatcher: GarmeVanUserCredentials not set.", nameof(Main));
            }

            garmeVanServiceLogger.Info("SystemPatcher: GetDefaultPatcherSettings: " + $"{credentials}", nameof(Main));

            try
            {
                SystemSecuritySettings systemSecuritySettings = await garmeVanServiceUsers.GetDefaultSystemSecuritySettings(credentials).ConfigureAwait(continueOnCapturedContext: true);
                garmeVanServiceLogger.Info("SystemPatcher: Got default patcher settings for " + $"{credentials}" + ".", nameof(Main));

                return systemSecuritySettings;
            }
            catch (Exception ex)
            {
                garmeVanServiceLogger.Error("SystemPatcher: Exception during GetDefaultSystemSecuritySettings: " + $"{credentials}: '{ex}'", nameof(Main));
                // The exception is rethrown rather than replaced with a preset. BtnCustomize_Click
                // relies on it to show an error and keep the dialog open.
                throw;
            }
        }

        /// <summary>
        /// <see cref="IDisposable"/> override.
        /// </summary>
        /// <param name="disposing">True if called from "Dispose".</param>
        protected override void Dispose(bool disposing)
        {
            // The null check covers the case where no components container was ever created.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Customize click event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void BtnCustomize_Click(object sender, EventArgs e)
        {
            // For the custom option, the customization form is shown without blocking and this
            // form is hidden. When that form closes, this form closes too if the result was OK,
            // and otherwise it is shown again so another option can be picked.
            if (rbCustom.Checked)
            {
                // The null-conditional operator passes a null path if no profile result has been
                // stored.
                CustomizableForm customizeDialog = new CustomizableForm(garmeVanServiceSystem, garmeVanServiceUsers, garmeVanServiceApplicationEntry, garmeVanServiceLogger, stringTable, profileAccessResult?.ProfilePath);
                customizeDialog.Show();
                customizeDialog.FormClosed += delegate
                {
                    if (customizeDialog.DialogResult == DialogResult.OK)
                    {
                        Close();
                        return;
                    }

                    Show();
                };
                Hide();
            }
            else
            {
                // Standard fetches the defaults synchronously. If that fails, the error is shown
                // and the method returns, leaving this form open. None uses the unprotected preset
                // without any service call.
                ApplyProgress.ApplySettings applySettings = new ApplyProgress.ApplySettings();
                if (rbStandard.Checked)
                {
                    try
                    {
                        applySettings.Settings = GetDefaultSystemSecuritySettings();
                    }
                    catch (Exception ex)
                    {
                        _ = MessageBox.Show(ex.Message, stringTable.GetString("text.atencao"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    applySettings.Settings = SystemSecuritySettings.Unprotected;
                }

                ApplyProgress applyProgress = new ApplyProgress(applySettings, garmeVanServiceUsers, garmeVanServiceLogger, garmeVanServiceSystem, stringTable);
                // DialogResult is read right after TryStart returns. OK closes this form, and any
                // other result leaves it open for another choice.
                applyProgress.TryStart();
                if (applyProgress.DialogResult == DialogResult.OK)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Creates and lays out the controls.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
            rbStandard = new RadioButton();
            rbNone = new RadioButton();
            rbCustom = new RadioButton();
            lblStandard = new Label();
            btnCustomize = new Button();
            btnCancel = new Button();
            lblNone = new Label();
            lblCustom = new Label();
            SuspendLayout();

            rbStandard.BackColor = Color.Transparent;
            rbStandard.Checked = true;
            rbStandard.Location = new Point(23, 14);
            rbStandard.Name = "rbStandard";
            rbStandard.Size = new Size(368, 61);
            rbStandard.TabIndex = 0;
            rbStandard.TabStop = true;
            rbStandard.Text = "Standard";
            rbStandard.UseVisualStyleBackColor = false;

            rbNone.BackColor = Color.Transparent;
            rbNone.Location = new Point(23, 75);
            rbNone.Name = "rbNone";
            rbNone.Size = new Size(368, 61);
            rbNone.TabIndex = 1;
            rbNone.Text = "None";
            rbNone.UseVisualStyleBackColor = false;

            rbCustom.BackColor = Color.Transparent;
            rbCustom.Location = new Point(23, 136);
            rbCustom.Name = "rbCustom";
            rbCustom.Size = new Size(368, 61);
            rbCustom.TabIndex = 2;
            rbCustom.Text = "Custom";
            rbCustom.UseVisualStyleBackColor = false;

            lblStandard.Location = new Point(150, 14);
            lblStandard.Name = "lblStandard";
            lblStandard.Size = new Size(231, 61);
            lblStandard.TabIndex = 5;
            lblStandard.Text = "Standard";
            lblStandard.TextAlign = ContentAlignment.MiddleLeft;

            btnCustomize.Location = new Point(235, 200);
            btnCustomize.Name = "btnCustomize";
            btnCustomize.Size = new Size(75, 23);
            btnCustomize.TabIndex = 3;
            btnCustomize.Text = "OK";
            btnCustomize.UseVisualStyleBackColor = true;
            btnCustomize.Click += BtnCustomize_Click;

            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(316, 200);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;

            lblNone.Location = new Point(150, 75);
            lblNone.Name = "lblNone";
            lblNone.Size = new Size(231, 61);
            lblNone.TabIndex = 6;
            lblNone.Text = "None";
            lblNone.TextAlign = ContentAlignment.MiddleLeft;

            lblCustom.Location = new Point(150, 136);
            lblCustom.Name = "lblCustom";
            lblCustom.Size = new Size(231, 61);
            lblCustom.TabIndex = 7;
            lblCustom.Text = "Custom";
            lblCustom.TextAlign = ContentAlignment.MiddleLeft;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(401, 232);
            Controls.Add(lblCustom);
            Controls.Add(lblNone);
            Controls.Add(lblStandard);
            Controls.Add(btnCancel);
            Controls.Add(btnCustomize);
            Controls.Add(rbCustom);
            Controls.Add(rbNone);
            Controls.Add(rbStandard);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Main";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "System Patcher";
            Load += Main_Load;
            ResumeLayout(false);
        }
    }
}
