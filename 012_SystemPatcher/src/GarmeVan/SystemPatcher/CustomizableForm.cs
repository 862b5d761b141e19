/*
 * Edits a user's system lock-down settings and hands them to an ApplyProgress run: logon
 * credentials, registry policies, hidden drive letters, folder access rights and allowed or denied
 * programs. On load, ApplyFormSettings fetches default settings (kept as
 * originalSystemSecuritySettings for the Reset buttons) and the user's own settings, then InitForm
 * fills each tab from the chosen copy. Every edit handler writes straight into
 * currentSystemSecuritySettings while also updating the grid's binding list, so the two must stay
 * in step. Apply prunes blank rows, validates the password fields and runs ApplyProgress. Load and
 * Export move the same settings object to and from a JSON file with the password encrypted.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Security;
using GarmeVan.Common.StringTable;
using GarmeVan.Common.User;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.SystemPatcher
{
    public sealed class CustomizableForm : Form
    {
        /// <summary>
        /// Service handle stored at construction; not read anywhere else in this class.
        /// </summary>
        private readonly IGarmeVanServiceApplicationEntry garmeVanService;

        private readonly IGarmeVanServiceLogger garmeVanServiceLogger;

        private readonly IGarmeVanServiceSystem garmeVanServiceSystem;

        private readonly IGarmeVanServiceUsers garmeVanServiceUsers;

        /// <summary>
        /// Key passed to StringCipher for the password kept in exported settings files;
        /// BtLoadSettings_Click must decrypt with the same key that BtSaveSettings_Click encrypted
        /// with.
        /// </summary>
        private readonly string keyString = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Profile folder compared against folder paths by IsSystemDrive to decide whether the
        /// folder warning note is shown.
        /// </summary>
        private readonly string garmeVanUserProfilePath;

        private readonly StringTable stringTable;

        /// <summary>
        /// Tab the user is on, recorded by OnTabControlSelecting so that leaving the logon tab can
        /// be vetoed when ValidateInput fails.
        /// </summary>
        private TabPage activeTab;

        /// <summary>
        /// Rows for generated (user-added) programs; InitPrograms replaces this list each time it
        /// rebuilds the grids.
        /// </summary>
        private BindingList<CustomExecutableAccessViewModel> customExecutableBindingList = new SortableBindingList<CustomExecutableAccessViewModel>();

        /// <summary>
        /// The live settings object that every edit handler mutates and that Apply, Export and Load
        /// hand on; it stays null until InitForm runs.
        /// </summary>
        private SystemSecuritySettings currentSystemSecuritySettings;

        /// <summary>
        /// Display name fetched from the service, kept so Apply only sends a new display name when
        /// the text box differs from it.
        /// </summary>
        private string currentUserDisplayName;

        /// <summary>
        /// One row per entry of currentSystemSecuritySettings.DirectoryAccessRights, in the same
        /// order, because removals use one index for both lists.
        /// </summary>
        private BindingList<FolderAccess> directoryAccessRightsBindingList = new BindingList<FolderAccess>();

        /// <summary>
        /// Clone of the default settings taken at load; the Reset buttons copy their sections back
        /// from here, so a reset restores defaults, not the user's last saved values.
        /// </summary>
        private SystemSecuritySettings originalSystemSecuritySettings;

        /// <summary>
        /// Rows for built-in (non-generated) programs; InitPrograms replaces this list each time it
        /// rebuilds the grids.
        /// </summary>
        private BindingList<ExecutableAccessViewModel> programsBindingList = new SortableBindingList<ExecutableAccessViewModel>();

        private IContainer components;
        private TabControl tabControl;
        private TabPage tabPageLogon;
        private TabPage tabPagePolicies;
        private TabPage tabPageDrives;
        private TabPage tabPageDirectoryAccess;
        private TabPage tabPagePrograms;
        private TextBox textBoxRepeatNewPassword;
        private Label lblRepeatNewPassword;
        private TextBox textBoxNewPassword;
        private Label lblNewPassword;
        private CheckBox chbCustomPassword;
        private CheckBox chbReplaceDisplayName;
        private TextBox txbDisplayName;
        private Label lblDisplayName;
        private TextBox textBoxUserName;
        private Label lblUserName;
        private Panel pnlButtons;
        private Panel pnlPolicies;
        private Panel pnlPoliciesHeader;
        private Label lblPoliciesDescription;
        private CheckedListBox clbDrives;
        private DataGridView dgvExecutable;
        private TreeView tvwPolicies;
        private DataGridView dgvDirectoryRight;
        private Button btResetPolicies;
        private DataGridViewTextBoxColumn colDirectoryPath;
        private DataGridViewButtonColumn colDirectoryBrowse;
        private DataGridViewCheckBoxColumn colDirectoryRead;
        private DataGridViewCheckBoxColumn colDirectoryWrite;
        private DataGridViewCheckBoxColumn colDirectoryExecute;
        private Label lblFolderSecurityNote;
        private OpenFileDialog ofdChooseApp;
        private Panel pnlDialogButtons;
        private Button btCancel;
        private Button btApply;
        private SplitContainer splitPrograms;
        private DataGridView dgwCustomApplication;
        private Panel pnlLogon;
        private Panel pnlLogonHeader;
        private Label lblLogonDescription;
        private Panel pnlPoliciesReset;
        private Panel pnlDrives;
        private Panel pnlDrivesHeader;
        private Label lblDrivesDescription;
        private Panel pnlDirectoryHeader;
        private Panel pnlDirectoryReset;
        private Button btResetDirectories;
        private Label lblDirectoryDescription;
        private Panel pnlDirectory;
        private Panel pnlProgramsHeader;
        private Panel pnlProgramsReset;
        private Button btResetPrograms;
        private Label lblProgramsDescription;
        private Panel pnlDirectoryButtons;
        private Button btDirectoryAdd;
        private Panel pnlDrivesReset;
        private Button btResetDrives;
        private Panel pnlCustomAppButtons;
        private Button btCustomAppAdd;
        private Panel pnlCustomAppHeader;
        private Label lblCustomAppDescription;
        private Button btDirectoryRemove;
        private Button btCustomAppRemove;
        private DataGridViewCheckBoxColumn colExecutableDenied;
        private DataGridViewTextBoxColumn colExecutableName;
        private DataGridViewTextBoxColumn colExecutableDetails;
        private DataGridViewCheckBoxColumn colCustomDenied;
        private DataGridViewTextBoxColumn colCustomName;
        private DataGridViewTextBoxColumn colCustomDetails;
        private DataGridViewTextBoxColumn colCustomPath;
        private DataGridViewButtonColumn colCustomBrowse;
        private Panel pnlSettingsButtons;
        private Button btSaveSettings;
        private Button btLoadSettings;
        private OpenFileDialog ofdLoadSettings;
        private SaveFileDialog sffSaveSettings;

        public CustomizableForm(
            IGarmeVanServiceSystem garmeVanServiceSystem,
            IGarmeVanServiceUsers garmeVanServiceUsers,
            IGarmeVanServiceApplicationEntry garmeVanServiceApplicationEntry,
            IGarmeVanServiceLogger garmeVanServiceLogger,
            StringTable stringTable,
            string garmeVanUserProfilePath)
        {
            this.stringTable = stringTable;
            this.garmeVanServiceSystem = garmeVanServiceSystem;
            this.garmeVanServiceUsers = garmeVanServiceUsers;
            garmeVanService = garmeVanServiceApplicationEntry;
            this.garmeVanServiceLogger = garmeVanServiceLogger;
            this.garmeVanUserProfilePath = garmeVanUserProfilePath;

            // Controls must exist before ControlTranslator can walk them and replace their texts
            // from the string table.
            InitializeComponent();
            ControlTranslator.Translate(this, stringTable);

            // Columns are declared in InitializeComponent with DataPropertyName set, so automatic
            // columns would only add duplicates once a binding list is assigned.
            dgvDirectoryRight.AutoGenerateColumns = false;
            dgvExecutable.AutoGenerateColumns = false;
            dgwCustomApplication.AutoGenerateColumns = false;
            // Starts as the tab shown on open, so the first tab change is checked against it.
            activeTab = tabControl.SelectedTab;

            // Selection colours equal the normal colours, so a selected cell in the built-in
            // programs grid looks unselected.
            dgvExecutable.DefaultCellStyle.SelectionBackColor =
                dgvExecutable.DefaultCellStyle.BackColor;
            dgvExecutable.DefaultCellStyle.SelectionForeColor =
                dgvExecutable.DefaultCellStyle.ForeColor;
            // Narrow row headers leave room for the data columns; RowHeadersWidthSizeMode is
            // DisableResizing so the width stays fixed.
            dgvDirectoryRight.RowHeadersWidth = 4;
            dgvExecutable.RowHeadersWidth = 4;
            dgwCustomApplication.RowHeadersWidth = 4;
        }

        /// <summary>
        /// Runs the async service calls on a worker task and blocks the UI thread until they
        /// finish. Its UI updates are queued with BeginInvoke, so they run only after this wait
        /// ends and the Load handler returns.
        /// </summary>
        private void ApplyFormSettings()
        {
            Task.Run(async () =>
            {
                var garmeVanUserCredentials = garmeVanServiceSystem.GarmeVanUserCredentials;

                // A null credential only changes what gets logged; the calls below still receive
                // it.
                if (garmeVanUserCredentials != null)
                {
                    garmeVanServiceLogger.Info($@"ApplyFormSettings garmeVanUserCredentials {garmeVanUserCredentials}",
                        GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                }
                else
                {
                    garmeVanServiceLogger.Error($@"ApplyFormSettings garmeVanUserCredentials == null",
                        GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                }

                garmeVanServiceLogger.Info(string.Format(ResourceStringLoader.GetString(-281642174), garmeVanUserCredentials),
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                var currentSecuritySettings =
                    await garmeVanServiceUsers.GetDefaultSystemSecuritySettings(garmeVanUserCredentials);
                // The defaults are cloned before any use, so later edits to the shown settings
                // cannot alter the reset source.
                originalSystemSecuritySettings = currentSecuritySettings.Clone();

                garmeVanServiceLogger.Info($@"ApplyFormSettings currentSecuritySettings ({garmeVanUserCredentials})",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);

                try
                {
                    var settings = await garmeVanServiceUsers.GetSystemSecuritySettings(garmeVanUserCredentials);
                    // A missing answer or one whose Type is Default means the user has no own
                    // settings, so the defaults are shown; otherwise the user's settings are.
                    if (settings == null || settings.Type == SystemSecuritySettingsType.Default)
                    {
                        garmeVanServiceLogger.Info($@"ApplyFormSettings InitForm(currentSecuritySettings) ({garmeVanUserCredentials})",
                            GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                        // Another clone, so the form edits its own copy and never the object kept
                        // in currentSecuritySettings.
                        BeginInvoke(new Action(() => InitForm(currentSecuritySettings.Clone())));
                    }
                    else
                    {
                        garmeVanServiceLogger.Info($@"ApplyFormSettings InitForm(currentUserSecuritySettings) ({garmeVanUserCredentials})",
                            GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                        BeginInvoke(new Action(() => InitForm(settings.Clone())));
                    }
                }
                catch
                {
                    garmeVanServiceLogger.Warn($@"failed to GetUserSecuritySettings ({garmeVanUserCredentials})",
                        GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                    BeginInvoke(new Action(() => InitForm(currentSecuritySettings.Clone())));
                }

                garmeVanServiceLogger.Info($@"begin GetDisplayName({garmeVanUserCredentials})",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                // Fetched after InitForm is queued, so the grids may be filled before the name
                // arrives; the name is then set in its own queued call.
                currentUserDisplayName = await garmeVanServiceUsers.GetDisplayName(garmeVanUserCredentials);
                garmeVanServiceLogger.Info($@"end GetDisplayName({garmeVanUserCredentials}) = {currentUserDisplayName}",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);


                BeginInvoke(new Action(() =>
                {
                    textBoxUserName.Text = garmeVanUserCredentials.UserName;
                    txbDisplayName.Text = currentUserDisplayName;
                }));
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Makes the given settings the current ones and rebuilds every tab from them; Load also
        /// calls it after reading a file.
        /// </summary>
        private void InitForm(SystemSecuritySettings systemSecuritySettings)
        {
            currentSystemSecuritySettings = systemSecuritySettings;

            garmeVanServiceLogger.Info(ResourceStringLoader.GetString(-281643672),
                GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);

            InitPrograms(systemSecuritySettings);
            InitDirectoryAccessRight(systemSecuritySettings);
            InitHideCommand(systemSecuritySettings);
            FillTreeView(systemSecuritySettings);

            garmeVanServiceLogger.Info(ResourceStringLoader.GetString(-281643703),
                GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
        }

        /// <summary>
        /// Rebuilds the policy tree from scratch; Clear is needed so a reset does not append a
        /// second copy of every group.
        /// </summary>
        private void FillTreeView(SystemSecuritySettings systemSecuritySettings)
        {
            tvwPolicies.BeginUpdate();
            tvwPolicies.Nodes.Clear();
            // Group nodes sit at the top level and their policies become child nodes, two levels
            // in all.
            FillTreeView(systemSecuritySettings.RegistryPolicyGroups, tvwPolicies.Nodes);
            tvwPolicies.EndUpdate();
            // Runs after EndUpdate so the expansion is drawn against the finished tree.
            tvwPolicies.ExpandAll();
        }

        private void FillTreeView(List<RegistryPolicyGroup> registryGroupPolicies, TreeNodeCollection nodeCollection)
        {
            foreach (var registryPolicyGroup in registryGroupPolicies)
            {
                var nodeGroup = new TreeNode();
                // The info object keeps a reference to its node so that OnPolicyAfterCheck can
                // reach the group's children through it.
                var registryPolicyGroupInfo = new RegistryPolicyGroupInfo(registryPolicyGroup, stringTable, nodeGroup);
                nodeGroup.Text = registryPolicyGroupInfo.ToString();
                // A group's tick comes from its info object's Selected value, while a policy's
                // tick comes from its Enabled flag.
                nodeGroup.Checked = registryPolicyGroupInfo.Selected;
                // Tag holds the info object that OnPolicyAfterCheck reads back to tell group nodes
                // from policy nodes.
                nodeGroup.Tag = registryPolicyGroupInfo;
                garmeVanServiceLogger.Verbose($@"registry policy group '{registryPolicyGroupInfo}'",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);

                FillTreeView(registryPolicyGroup.Policies, nodeGroup.Nodes);

                nodeCollection.Add(nodeGroup);
            }
        }

        private void FillTreeView(List<RegistryPolicy> registryPolicies, TreeNodeCollection nodeCollection)
        {
            foreach (var registryPolicy in registryPolicies)
            {
                var node = new TreeNode();
                var registryPolicyInfo = new RegistryPolicyInfo(registryPolicy, stringTable, node);
                node.Text = registryPolicyInfo.ToString();
                node.Checked = registryPolicy.Enabled;
                node.Tag = registryPolicyInfo;
                garmeVanServiceLogger.Verbose(
                    $@"registry policy '{registryPolicyInfo}' node.Checked: '{registryPolicy.Enabled}'",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);

                nodeCollection.Add(node);
            }
        }

        private void InitPrograms(SystemSecuritySettings systemSecuritySettings)
        {
            // Fresh lists on every call, so a reset binds new rows and never mixes in rows of the
            // previous settings.
            programsBindingList = new SortableBindingList<ExecutableAccessViewModel>();
            customExecutableBindingList = new SortableBindingList<CustomExecutableAccessViewModel>
            {
                AllowNew = false
            };

            foreach (var executableAccess in systemSecuritySettings.Programs)
            {
                // IsGenerated picks the grid: generated entries, including those added with the
                // Add button, go to the lower custom grid, the rest to the upper built-in grid.
                if (executableAccess.IsGenerated)
                {
                    var rowModel = new CustomExecutableAccessViewModel(executableAccess, stringTable);
                    customExecutableBindingList.Add(rowModel);
                    garmeVanServiceLogger.Verbose(
                        $@"custom executable access: Denied: {rowModel.Denied}, Path: '{rowModel.Path}', Name: '{rowModel.Name}'",
                        GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                }
                else
                {
                    var rowModel = new ExecutableAccessViewModel(executableAccess, stringTable);
                    programsBindingList.Add(rowModel);
                    garmeVanServiceLogger.Verbose(
                        $@"executable access: Denied: {rowModel.Denied}, Name: '{rowModel.Name}'",
                        GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                }
            }

            dgvExecutable.DataSource = programsBindingList;
            dgwCustomApplication.DataSource = customExecutableBindingList;
        }


        private void InitDirectoryAccessRight(SystemSecuritySettings systemSecuritySettings)
        {
            FolderAccess rowModel;
            // AllowNew is off so the grid cannot create rows itself; rows only come from the
            // settings or from OnAddFolderClicked, which adds to both lists.
            directoryAccessRightsBindingList = new BindingList<FolderAccess>
            {
                AllowNew = false
            };
            foreach (var folderAccess in systemSecuritySettings.DirectoryAccessRights)
            {
                rowModel = new FolderAccess(folderAccess);
                directoryAccessRightsBindingList.Add(rowModel);
                garmeVanServiceLogger.Verbose(
                    $@"dgvDirectoryRight Added: Path '{rowModel.Path}', Read: {rowModel.Read}, Write: {rowModel.Write}, Execute: {rowModel.Execute}",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
            }

            dgvDirectoryRight.DataSource = directoryAccessRightsBindingList;
        }

        private void InitHideCommand(SystemSecuritySettings systemSecuritySettings)
        {
            // Only mounted drives are returned; they add a volume label and type to the matching
            // letter's text.
            var visibleDrives = DriveInfo.GetDrives();
            var drives = new List<VisibleDriveInfo>();

            // Always 26 entries, one per letter, so VisibleDrives must hold at least 26 flags and
            // list index equals letter offset; index 2 becomes "C:".
            for (byte index = 0; index < 26; index += 1)
            {
                var drive = new VisibleDriveInfo
                {
                    Index = index,
                    Visible = systemSecuritySettings.VisibleDrives[index],
                    DisplayName = $@"{(char) ('A' + index)}:"
                };

                var systemDrive = visibleDrives.FirstOrDefault(info =>
                {
                    try
                    {
                        // Matches by the first character of the drive name: "D:\" gives 'd' - 'a'
                        // = 3. A name that throws, such as an empty one, counts as no match.
                        return (char.ToLowerInvariant(info.Name[0]) - 'a') == index;
                    }
                    catch
                    {
                        return false;
                    }
                });

                if (systemDrive != null)
                {
                    try
                    {
                        // For letter C with volume label "Data" the text becomes "C: (Data)", then
                        // a separator string and the drive type are appended.
                        if (!string.IsNullOrWhiteSpace(systemDrive.VolumeLabel))
                        {
                            drive.DisplayName = $@"{drive.DisplayName} ({systemDrive.VolumeLabel})";
                        }

                        drive.DisplayName = drive.DisplayName + ResourceStringLoader.GetString(-281644008) + systemDrive.DriveType.ToString();
                    }
                    catch
                    {
                        // ignore
                    }
                }

                garmeVanServiceLogger.Verbose(
                    $@"drive Index: {drive.Index}, DisplayName: '{drive.DisplayName}', Visible: {drive.Visible}",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                drives.Add(drive);
            }

            clbDrives.Items.Clear();
            foreach (var drive in drives)
            {
                // A ticked item means a hidden drive, so the check state is the inverse of
                // Visible.
                clbDrives.Items.Add(drive, !drive.Visible);
            }
        }


        /// <summary>
        /// The two password boxes are editable only while a custom password is requested;
        /// ValidateInput checks them only then.
        /// </summary>
        private void OnCustomPasswordCheckedChanged(object sender, EventArgs e)
        {
            var customPassword = chbCustomPassword.Checked;
            textBoxNewPassword.Enabled = customPassword;
            textBoxRepeatNewPassword.Enabled = customPassword;
        }

        private void OnReplaceDisplayNameCheckedChanged(object sender, EventArgs e)
        {
            txbDisplayName.Enabled = chbReplaceDisplayName.Checked;
        }

        /// <summary>
        /// Returns false and shows a warning when a custom password is requested and the two boxes
        /// differ or the first is empty. Mismatch is tested first: "a" and "b" fail on mismatch,
        /// two empty boxes pass that test and then fail the empty test.
        /// </summary>
        private bool ValidateInput()
        {
            if (chbCustomPassword.Checked)
            {
                if (textBoxNewPassword.Text != textBoxRepeatNewPassword.Text)
                {
                    MessageBoxPresenter.Show(ControlTranslator.Translate("The passwords do not match.", stringTable),
                        ControlTranslator.Translate("Log on Settings", stringTable), MessageBoxIcon.Warning, null);
                    return false;
                }

                if (string.IsNullOrEmpty(textBoxNewPassword.Text))
                {
                    MessageBoxPresenter.Show(
                        ControlTranslator.Translate("The password must not be empty and must not be the same as user name.", stringTable),
                        ControlTranslator.Translate(ResourceStringLoader.GetString(-281643139), stringTable), MessageBoxIcon.Warning, null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps the user on the logon tab while its password input is invalid; the tab change is
        /// cancelled and activeTab stays unchanged.
        /// </summary>
        private void OnTabControlSelecting(object sender, TabControlCancelEventArgs e)
        {
            if (activeTab == tabPageLogon && !ValidateInput())
            {
                e.Cancel = true;
            }

            if (!e.Cancel)
            {
                activeTab = tabControl.SelectedTab;
            }
        }

        /// <summary>
        /// A policy node copies its tick into its info object's Selected flag. A group node only
        /// pushes its tick down to its children, and each child's own AfterCheck then updates that
        /// child's flag.
        /// </summary>
        private void OnPolicyAfterCheck(object sender, TreeViewEventArgs e)
        {
            var registryPolicyInfo = e.Node.Tag as RegistryPolicyInfo;
            if (registryPolicyInfo != null)
            {
                registryPolicyInfo.Selected = e.Node.Checked;
                return;
            }

            var registryPolicyGroupInfo = e.Node.Tag as RegistryPolicyGroupInfo;
            if (registryPolicyGroupInfo != null)
            {
                foreach (var node in registryPolicyGroupInfo.Node.Nodes.OfType<TreeNode>())
                {
                    node.Checked = e.Node.Checked;
                }
            }
        }

        /// <summary>
        /// Cancelling every selection keeps nodes from being highlighted, so the tree is used only
        /// through its check boxes.
        /// </summary>
        private void OnBeforeTreeNodeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so the new state is read from
        /// e.NewValue; ticked means hidden, so Visible is the inverse.
        /// </summary>
        private void OnDrivesItemCheck(object sender, ItemCheckEventArgs e)
        {
            currentSystemSecuritySettings.VisibleDrives[e.Index] = e.NewValue != CheckState.Checked;
            ((VisibleDriveInfo) clbDrives.Items[e.Index]).Visible = e.NewValue != CheckState.Checked;
        }

        /// <summary>
        /// Validation comes first so an invalid password never reaches ApplyProgress; the form
        /// closes with OK only when the progress dialog reports OK.
        /// </summary>
        private void OnButtonApplyClicked(object sender, EventArgs e)
        {
            if (!ValidateInput())
            {
                return;
            }

            // Blank program rows and folder rows without a path are pruned first, so neither is
            // sent.
            ClearCustomProgramsWithoutName();
            UpdateDirectoryAccessRights();

            // A null password means no new password is requested; a display name is sent only when
            // replacement is ticked and the text differs from the one fetched at load.
            var wizardSettings = new ApplyProgress.ApplySettings()
            {
                Settings = currentSystemSecuritySettings,
                AllowCustomizedMarking = true,
                NewUserPassword = chbCustomPassword.Checked ? textBoxNewPassword.Text : null,
                UserDisplayName = chbReplaceDisplayName.Checked && currentUserDisplayName != txbDisplayName.Text ? txbDisplayName.Text : null
            };

            var wizard = new ApplyProgress(wizardSettings, garmeVanServiceUsers, garmeVanServiceLogger, garmeVanServiceSystem, stringTable);


            wizard.TryStart();

            if (wizard.DialogResult == DialogResult.OK)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void OnButtonCancelClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Copies each default group with the RegistryPolicyGroup copy constructor, so later edits
        /// do not reach the defaults, then rebuilds the tree.
        /// </summary>
        private void OnButtonResetPolicyClicked(object sender, EventArgs e)
        {
            currentSystemSecuritySettings.RegistryPolicyGroups.Clear();
            foreach (var registryPolicyGroup in originalSystemSecuritySettings.RegistryPolicyGroups)
            {
                currentSystemSecuritySettings.RegistryPolicyGroups.Add(new RegistryPolicyGroup(registryPolicyGroup));
            }

            FillTreeView(currentSystemSecuritySettings);
        }

        /// <summary>
        /// Restores folder rights from the defaults as copies, then rebinds the grid so rows and
        /// settings line up again by index.
        /// </summary>
        private void OnButtonResetFolderAccess(object sender, EventArgs e)
        {
            currentSystemSecuritySettings.DirectoryAccessRights.Clear();
            foreach (var originalDirectoryAccessRight in originalSystemSecuritySettings.DirectoryAccessRights)
            {
                currentSystemSecuritySettings.DirectoryAccessRights.Add(new DirectoryAccessRight(originalDirectoryAccessRight));
            }

            InitDirectoryAccessRight(currentSystemSecuritySettings);
        }

        /// <summary>
        /// Marks every drive visible and unticks every item. This assumes VisibleDrives has no more
        /// entries than the list, which InitHideCommand fills with 26 items.
        /// </summary>
        private void OnButtonResetDriveSettings(object sender, EventArgs e)
        {
            for (var index = 0; index < currentSystemSecuritySettings.VisibleDrives.Length; index++)
            {
                currentSystemSecuritySettings.VisibleDrives[index] = true;
                clbDrives.SetItemChecked(index, false);
                ((VisibleDriveInfo) clbDrives.Items[index]).Visible = true;
            }
        }

        /// <summary>
        /// Restores both program lists from the defaults as copies; InitPrograms then splits them
        /// again into built-in and custom rows.
        /// </summary>
        private void OnButtonResetCommands(object sender, EventArgs e)
        {
            currentSystemSecuritySettings.Programs.Clear();
            foreach (var executableAccess in originalSystemSecuritySettings.Programs)
            {
                currentSystemSecuritySettings.Programs.Add(new ExecutableAccess(executableAccess));
            }

            InitPrograms(currentSystemSecuritySettings);
        }

        private void OnProgramsCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index is a header click and is ignored.
            if (e.RowIndex < 0)
            {
                return;
            }

            var row = dgwCustomApplication.Rows[e.RowIndex];

            // The name looked up here is the one given to the browse button column, so only clicks
            // on that button open the file chooser.
            if (e.ColumnIndex == dgwCustomApplication.Columns["pathDataGridViewTextBoxColumn"].Index)
            {
                if (ofdChooseApp.ShowDialog() == DialogResult.OK)
                {
                    ((CustomExecutableAccessViewModel)row.DataBoundItem).Path = ofdChooseApp.FileName;
                    // The path is set on the bound view model, so the grid is redrawn to show the
                    // new value.
                    dgwCustomApplication.Update();
                    dgwCustomApplication.Refresh();
                }
            }
        }

        private void OnDirectoryRightCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks on a button column in a data row open the folder chooser.
            if (dgvDirectoryRight.Columns[e.ColumnIndex] is DataGridViewButtonColumn && e.RowIndex >= 0)
            {
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK &&
                        !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                    {
                        // Writes the chosen folder into the path cell, which is bound to
                        // FolderAccess.Path; this raises CellValueChanged and so updates the
                        // warning note.
                        dgvDirectoryRight.Rows[e.RowIndex].Cells[ResourceStringLoader.GetString(-281643171)].Value =
                            folderBrowserDialog.SelectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Only changes to the path column can alter whether the warning note applies.
        /// </summary>
        private void OnDirectoryRightCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == dgvDirectoryRight.Columns[ResourceStringLoader.GetString(-281643171)].Index)
            {
                UpdateFolderSecurityNote();
            }
        }

        private void OnDirectoryRightSelectionChanged(object sender, EventArgs e)
        {
            // Remove is enabled when a row or any cell is selected, matching the two ways
            // OnDirectoryAccessRemoveClicked finds its row.
            btDirectoryRemove.Enabled = dgvDirectoryRight.SelectedRows.Count > 0 || dgvDirectoryRight.SelectedCells.Count > 0;
            UpdateFolderSecurityNote();
        }

        /// <summary>
        /// Pruning rows without a path first keeps unused blank rows from piling up; the new right
        /// is added to the settings and to the binding list at the same end position.
        /// </summary>
        private void OnAddFolderClicked(object sender, EventArgs e)
        {
            UpdateDirectoryAccessRights();

            var directoryRight = new DirectoryAccessRight();
            currentSystemSecuritySettings.DirectoryAccessRights.Add(directoryRight);
            directoryAccessRightsBindingList.Add(new FolderAccess(directoryRight));

            dgvDirectoryRight.ClearSelection();
            // AllowUserToAddRows is off, so the last row is the one just added; it is selected and
            // scrolled into view.
            var newRowIndex = dgvDirectoryRight.Rows.Count - 1;
            dgvDirectoryRight.Rows[newRowIndex].Selected = true;

            dgvDirectoryRight.Rows[newRowIndex].Cells[0].Selected = true;
            dgvDirectoryRight.FirstDisplayedScrollingRowIndex = newRowIndex;
        }

        /// <summary>
        /// New entries are generated and denied by default, so they appear in the custom grid and
        /// InitPrograms would put them there again.
        /// </summary>
        private void OnAddApplicationClicked(object sender, EventArgs e)
        {
            ClearCustomProgramsWithoutName();

            var executableAccess = new ExecutableAccess()
            {
                IsGenerated = true,
                Denied = true
            };
            currentSystemSecuritySettings.Programs.Add(executableAccess);
            customExecutableBindingList.Add(new CustomExecutableAccessViewModel(executableAccess, stringTable));

            dgwCustomApplication.ClearSelection();
            var newRowIndex = dgwCustomApplication.Rows.Count - 1;
            dgwCustomApplication.Rows[newRowIndex].Selected = true;

            dgwCustomApplication.Rows[newRowIndex].Cells[0].Selected = true;
            dgwCustomApplication.FirstDisplayedScrollingRowIndex = newRowIndex;
        }

        /// <summary>
        /// Removes custom rows whose Name and Path are both empty. Programs is matched by object
        /// rather than index because it also holds built-in entries. After a removal i is
        /// decremented so the row that moved into slot i is checked too: for rows [blank, blank,
        /// app] both blanks are removed.
        /// </summary>
        private void ClearCustomProgramsWithoutName()
        {
            for (var i = 0; i < customExecutableBindingList.Count; i++)
            {
                var item = customExecutableBindingList[i];
                if (string.IsNullOrEmpty(item.Name))
                {
                    if (string.IsNullOrEmpty(item.Path))
                    {
                        customExecutableBindingList.RemoveAt(i);
                        currentSystemSecuritySettings.Programs.Remove(item.GetExecutableAccess());
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Drops folder rows with an empty path from both lists by the same index, which works only
        /// while both lists keep the same order. The decrement handles runs of blanks: for [blank,
        /// blank, D:\x] both blanks go and index 0 ends up as D:\x.
        /// </summary>
        private void UpdateDirectoryAccessRights()
        {
            for (var i = 0; i < directoryAccessRightsBindingList.Count; i++)
            {
                if (string.IsNullOrEmpty(directoryAccessRightsBindingList[i].Path))
                {
                    directoryAccessRightsBindingList.RemoveAt(i);
                    currentSystemSecuritySettings.DirectoryAccessRights.RemoveAt(i);
                    i--;
                }
            }
        }

        private void OnProgramsRowCanceled(object sender, DataGridViewRowCancelEventArgs e)
        {
            var item = (ExecutableAccessViewModel) e.Row.DataBoundItem;
            currentSystemSecuritySettings.Programs.Remove(item.GetExecutableAccess());
        }

        /// <summary>
        /// Shows the warning note when the current row's path is the C: root or the profile folder;
        /// with no current row the path is null and the note is hidden.
        /// </summary>
        private void UpdateFolderSecurityNote()
        {
            var path = (dgvDirectoryRight.CurrentRow?.DataBoundItem as FolderAccess)?.Path;
            lblFolderSecurityNote.Visible = IsSystemDrive(path);
        }

        /// <summary>
        /// Trailing slashes and case are ignored: "c:\" and "C:/" both count as C:, and
        /// "C:\Users\x\" equals a profile path of "C:\Users\X". A null path matches neither, and an
        /// empty profile path disables the profile test.
        /// </summary>
        private bool IsSystemDrive(string path)
        {
            var trimmed = path?.TrimEnd('\\', '/');
            return string.Equals(trimmed, @"C:", StringComparison.InvariantCultureIgnoreCase) ||
                   (!string.IsNullOrWhiteSpace(garmeVanUserProfilePath) &&
                    string.Equals(trimmed, garmeVanUserProfilePath.TrimEnd('\\', '/'),
                        StringComparison.InvariantCultureIgnoreCase));
        }

        private void OnDirectoryAccessRemoveClicked(object sender, EventArgs e)
        {
            // The Remove button is enabled only while something is selected, so one of the two
            // selection collections has an entry; the same index is removed from both lists to
            // keep them aligned.
            var rowIndex = dgvDirectoryRight.SelectedRows.Count > 0 ? dgvDirectoryRight.SelectedRows[0].Index : dgvDirectoryRight.SelectedCells[0].RowIndex;
            directoryAccessRightsBindingList.RemoveAt(rowIndex);
            currentSystemSecuritySettings.DirectoryAccessRights.RemoveAt(rowIndex);
        }

        private void OnCustomAppSelectionChanged(object sender, EventArgs e)
        {
            btCustomAppRemove.Enabled = dgwCustomApplication.SelectedRows.Count > 0 || dgwCustomApplication.SelectedCells.Count > 0;
        }

        /// <summary>
        /// The entry is removed from Programs by object, because indices in the custom grid do not
        /// match indices in Programs.
        /// </summary>
        private void OnCustomAppRemoveClicked(object sender, EventArgs e)
        {
            var row = dgwCustomApplication.SelectedRows.Count > 0 ? dgwCustomApplication.SelectedRows[0] : dgwCustomApplication.SelectedCells[0].OwningRow;
            var removedBinding = (CustomExecutableAccessViewModel) row.DataBoundItem;
            customExecutableBindingList.Remove(removedBinding);
            currentSystemSecuritySettings.Programs.Remove(removedBinding.GetExecutableAccess());
        }

        /// <summary>
        /// Replaces the current settings with the file's, rebuilds every tab, restores the display
        /// name and password choices, and then runs Apply right away. An exception from any of
        /// these steps, Apply included, is reported as a load error.
        /// </summary>
        private void BtLoadSettings_Click(object sender, EventArgs e)
        {
            if (ofdLoadSettings.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                var fromFile = SystemSecuritySettings.LoadFromFile(ofdLoadSettings.FileName,
                    JsonSerializerHelper.DefaultSerializer);

                // originalSystemSecuritySettings is left as is, so Reset still returns to the
                // service defaults, not to the loaded file.
                currentSystemSecuritySettings = fromFile;

                InitForm(currentSystemSecuritySettings);

                if (currentSystemSecuritySettings.UserDisplayName != null)
                {
                    chbReplaceDisplayName.Checked = true;
                    txbDisplayName.Text = currentSystemSecuritySettings.UserDisplayName;
                }

                if (currentSystemSecuritySettings.UserPassword != null)
                {
                    // The stored password is decrypted with the same key used on export. It goes
                    // into the new-password boxes only when it differs from the current
                    // credential's password; otherwise the boxes are cleared and no change is
                    // requested.
                    var userPassword = StringCipher.Decrypt(currentSystemSecuritySettings.UserPassword,
                        keyString);
                    var credentials = garmeVanServiceSystem.GarmeVanUserCredentials;
                    chbCustomPassword.Checked = credentials.Password != userPassword;
                    if (chbCustomPassword.Checked)
                    {
                        textBoxNewPassword.Text = userPassword;
                        textBoxRepeatNewPassword.Text = userPassword;
                    }
                    else
                    {
                        textBoxNewPassword.Text = string.Empty;
                        textBoxRepeatNewPassword.Text = string.Empty;
                    }
                }

                MessageBoxPresenter.Show(ControlTranslator.Translate("Loaded setings successfully", stringTable),
                    ControlTranslator.Translate("Load Settings", stringTable), MessageBoxIcon.Information, null);
                // Loading applies at once, so a valid file goes through validation and
                // ApplyProgress with no further click.
                OnButtonApplyClicked(sender, e);
            }
            catch(Exception ex)
            {
                garmeVanServiceLogger.Error($@"Error loading security settings file: {ex}",
                    GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);

                MessageBoxPresenter.Show(ControlTranslator.Translate("Error loading security settings file", stringTable),
                    ControlTranslator.Translate("Load Settings", stringTable), MessageBoxIcon.Error, null);
            }
        }

        /// <summary>
        /// Writes the display name and password choices into the current settings object before
        /// serialising it, so these fields also stay on that object after export.
        /// </summary>
        private void BtSaveSettings_Click(object sender, EventArgs e)
        {
            if (sffSaveSettings.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                if (chbReplaceDisplayName.Checked)
                    currentSystemSecuritySettings.UserDisplayName = txbDisplayName.Text;
                else
                    currentSystemSecuritySettings.UserDisplayName = null;

                // A requested non-empty new password is stored, and otherwise the current
                // credential's password, so an exported file always carries an encrypted password.
                if (chbCustomPassword.Checked && !string.IsNullOrEmpty(textBoxNewPassword.Text))
                {
                    currentSystemSecuritySettings.UserPassword =
                        StringCipher.Encrypt(textBoxNewPassword.Text, keyString);
                }
                else
                {
                    var credentials = garmeVanServiceSystem.GarmeVanUserCredentials;
                    currentSystemSecuritySettings.UserPassword =
                        StringCipher.Encrypt(credentials.Password, keyString);
                }

                // The serializer is the same one LoadFromFile receives on import, which lets Load
                // read the file back.
                var jsonSaveSettings = JObject.FromObject(currentSystemSecuritySettings, JsonSerializerHelper.DefaultSerializer);
                File.WriteAllText(sffSaveSettings.FileName, jsonSaveSettings.ToString());

                MessageBoxPresenter.Show(ControlTranslator.Translate("Export was successful", stringTable),
                    ControlTranslator.Translate("Export Settings", stringTable), MessageBoxIcon.Information, null);
            }
            catch (Exception ex)
            {
                garmeVanServiceLogger.Error($@"Error Saving settings: {ex}", GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);

                MessageBoxPresenter.Show(ControlTranslator.Translate("Error saving security settings", stringTable),
                    ControlTranslator.Translate("Export Settings", stringTable), MessageBoxIcon.Error, null);

            }
        }

        /// <summary>
        /// All data loading starts here rather than in the constructor, so the form's handle exists
        /// when the worker task queues its BeginInvoke calls.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            ApplyFormSettings();
        }

        /// <summary>
        /// Releases the designer components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the five tabs, both button bars and the file dialogs, and wires every event
        /// handler used above. Grid columns bind to view-model properties through DataPropertyName,
        /// so renaming a property needs a matching change to the resource string that names it.
        /// </summary>
        private void InitializeComponent()
        {
            var directoryBrowseCellStyle = new DataGridViewCellStyle();
            var customBrowseCellStyle = new DataGridViewCellStyle();
            var resources = new ComponentResourceManager(typeof(CustomizableForm));
            tabControl = new TabControl();
            tabPageLogon = new TabPage();
            pnlLogon = new Panel();
            txbDisplayName = new TextBox();
            textBoxRepeatNewPassword = new TextBox();
            lblUserName = new Label();
            lblRepeatNewPassword = new Label();
            textBoxUserName = new TextBox();
            textBoxNewPassword = new TextBox();
            lblDisplayName = new Label();
            lblNewPassword = new Label();
            chbReplaceDisplayName = new CheckBox();
            chbCustomPassword = new CheckBox();
            pnlLogonHeader = new Panel();
            lblLogonDescription = new Label();
            tabPagePolicies = new TabPage();
            pnlPolicies = new Panel();
            tvwPolicies = new TreeView();
            pnlPoliciesHeader = new Panel();
            pnlPoliciesReset = new Panel();
            btResetPolicies = new Button();
            lblPoliciesDescription = new Label();
            tabPageDrives = new TabPage();
            pnlDrives = new Panel();
            clbDrives = new CheckedListBox();
            pnlDrivesHeader = new Panel();
            pnlDrivesReset = new Panel();
            btResetDrives = new Button();
            lblDrivesDescription = new Label();
            tabPageDirectoryAccess = new TabPage();
            pnlDirectory = new Panel();
            dgvDirectoryRight = new DataGridView();
            colDirectoryPath = new DataGridViewTextBoxColumn();
            colDirectoryBrowse = new DataGridViewButtonColumn();
            colDirectoryRead = new DataGridViewCheckBoxColumn();
            colDirectoryWrite = new DataGridViewCheckBoxColumn();
            colDirectoryExecute = new DataGridViewCheckBoxColumn();
            lblFolderSecurityNote = new Label();
            pnlDirectoryButtons = new Panel();
            btDirectoryRemove = new Button();
            btDirectoryAdd = new Button();
            pnlDirectoryHeader = new Panel();
            pnlDirectoryReset = new Panel();
            btResetDirectories = new Button();
            lblDirectoryDescription = new Label();
            tabPagePrograms = new TabPage();
            splitPrograms = new SplitContainer();
            dgvExecutable = new DataGridView();
            colExecutableDenied = new DataGridViewCheckBoxColumn();
            colExecutableName = new DataGridViewTextBoxColumn();
            colExecutableDetails = new DataGridViewTextBoxColumn();
            dgwCustomApplication = new DataGridView();
            colCustomDenied = new DataGridViewCheckBoxColumn();
            colCustomName = new DataGridViewTextBoxColumn();
            colCustomDetails = new DataGridViewTextBoxColumn();
            colCustomPath = new DataGridViewTextBoxColumn();
            colCustomBrowse = new DataGridViewButtonColumn();
            pnlCustomAppHeader = new Panel();
            lblCustomAppDescription = new Label();
            pnlCustomAppButtons = new Panel();
            btCustomAppRemove = new Button();
            btCustomAppAdd = new Button();
            pnlProgramsHeader = new Panel();
            pnlProgramsReset = new Panel();
            btResetPrograms = new Button();
            lblProgramsDescription = new Label();
            pnlButtons = new Panel();
            pnlSettingsButtons = new Panel();
            btSaveSettings = new Button();
            btLoadSettings = new Button();
            pnlDialogButtons = new Panel();
            btCancel = new Button();
            btApply = new Button();
            ofdChooseApp = new OpenFileDialog();
            ofdLoadSettings = new OpenFileDialog();
            sffSaveSettings = new SaveFileDialog();
            tabControl.SuspendLayout();
            tabPageLogon.SuspendLayout();
            pnlLogon.SuspendLayout();
            pnlLogonHeader.SuspendLayout();
            tabPagePolicies.SuspendLayout();
            pnlPolicies.SuspendLayout();
            pnlPoliciesHeader.SuspendLayout();
            pnlPoliciesReset.SuspendLayout();
            tabPageDrives.SuspendLayout();
            pnlDrives.SuspendLayout();
            pnlDrivesHeader.SuspendLayout();
            pnlDrivesReset.SuspendLayout();
            tabPageDirectoryAccess.SuspendLayout();
            pnlDirectory.SuspendLayout();
            ((ISupportInitialize) dgvDirectoryRight).BeginInit();
            pnlDirectoryButtons.SuspendLayout();
            pnlDirectoryHeader.SuspendLayout();
            pnlDirectoryReset.SuspendLayout();
            tabPagePrograms.SuspendLayout();
            ((ISupportInitialize) splitPrograms).BeginInit();
            splitPrograms.Panel1.SuspendLayout();
            splitPrograms.Panel2.SuspendLayout();
            splitPrograms.SuspendLayout();
            ((ISupportInitialize) dgvExecutable).BeginInit();
            ((ISupportInitialize) dgwCustomApplication).BeginInit();
            pnlCustomAppHeader.SuspendLayout();
            pnlCustomAppButtons.SuspendLayout();
            pnlProgramsHeader.SuspendLayout();
            pnlProgramsReset.SuspendLayout();
            pnlButtons.SuspendLayout();
            pnlSettingsButtons.SuspendLayout();
            pnlDialogButtons.SuspendLayout();
            SuspendLayout();
            // 
            // tabControl
            // 
            tabControl.Controls.Add(tabPageLogon);
            tabControl.Controls.Add(tabPagePolicies);
            tabControl.Controls.Add(tabPageDrives);
            tabControl.Controls.Add(tabPageDirectoryAccess);
            tabControl.Controls.Add(tabPagePrograms);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new Point(0, 0);
            tabControl.Name = ResourceStringLoader.GetString(-281643476);
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(706, 396);
            tabControl.TabIndex = 0;
            tabControl.Selecting += OnTabControlSelecting;
            // 
            // tabPageLogon
            // 
            tabPageLogon.Controls.Add(pnlLogon);
            tabPageLogon.Controls.Add(pnlLogonHeader);
            tabPageLogon.Location = new Point(4, 22);
            tabPageLogon.Name = ResourceStringLoader.GetString(-281643519);
            tabPageLogon.Size = new Size(698, 370);
            tabPageLogon.TabIndex = 0;
            tabPageLogon.Text = ResourceStringLoader.GetString(-281643490);
            tabPageLogon.UseVisualStyleBackColor = true;
            // 
            // pnlLogon
            // 
            pnlLogon.Controls.Add(txbDisplayName);
            pnlLogon.Controls.Add(textBoxRepeatNewPassword);
            pnlLogon.Controls.Add(lblUserName);
            pnlLogon.Controls.Add(lblRepeatNewPassword);
            pnlLogon.Controls.Add(textBoxUserName);
            pnlLogon.Controls.Add(textBoxNewPassword);
            pnlLogon.Controls.Add(lblDisplayName);
            pnlLogon.Controls.Add(lblNewPassword);
            pnlLogon.Controls.Add(chbReplaceDisplayName);
            pnlLogon.Controls.Add(chbCustomPassword);
            pnlLogon.Dock = DockStyle.Fill;
            pnlLogon.Location = new Point(0, 42);
            pnlLogon.Name = ResourceStringLoader.GetString(-281644553);
            pnlLogon.Size = new Size(698, 328);
            pnlLogon.TabIndex = 11;
            // 
            // txbDisplayName
            // 
            txbDisplayName.Location = new Point(117, 76);
            txbDisplayName.Name = ResourceStringLoader.GetString(-281644607);
            txbDisplayName.Size = new Size(266, 20);
            txbDisplayName.TabIndex = 3;
            // 
            // textBoxRepeatNewPassword
            // 
            textBoxRepeatNewPassword.Enabled = false;
            textBoxRepeatNewPassword.Location = new Point(117, 168);
            textBoxRepeatNewPassword.Name = ResourceStringLoader.GetString(-281644578);
            textBoxRepeatNewPassword.PasswordChar = '*';
            textBoxRepeatNewPassword.Size = new Size(266, 20);
            textBoxRepeatNewPassword.TabIndex = 9;
            // 
            // lblUserName
            // 
            lblUserName.AutoSize = true;
            lblUserName.Location = new Point(18, 19);
            lblUserName.Name = ResourceStringLoader.GetString(-281642854);
            lblUserName.Size = new Size(69, 13);
            lblUserName.TabIndex = 0;
            lblUserName.Text = ResourceStringLoader.GetString(-281644621);
            // 
            // lblRepeatNewPassword
            // 
            lblRepeatNewPassword.AutoSize = true;
            lblRepeatNewPassword.Location = new Point(18, 171);
            lblRepeatNewPassword.Name = ResourceStringLoader.GetString(-281644671);
            lblRepeatNewPassword.Size = new Size(149, 13);
            lblRepeatNewPassword.TabIndex = 8;
            lblRepeatNewPassword.Text = ResourceStringLoader.GetString(-281644654);
            // 
            // textBoxUserName
            // 
            textBoxUserName.Location = new Point(117, 16);
            textBoxUserName.Name = ResourceStringLoader.GetString(-281644688);
            textBoxUserName.ReadOnly = true;
            textBoxUserName.Size = new Size(266, 20);
            textBoxUserName.TabIndex = 1;
            // 
            // textBoxNewPassword
            // 
            textBoxNewPassword.Enabled = false;
            textBoxNewPassword.Location = new Point(117, 142);
            textBoxNewPassword.Name = ResourceStringLoader.GetString(-281644726);
            textBoxNewPassword.PasswordChar = '*';
            textBoxNewPassword.Size = new Size(266, 20);
            textBoxNewPassword.TabIndex = 7;
            // 
            // lblDisplayName
            // 
            lblDisplayName.AutoSize = true;
            lblDisplayName.Location = new Point(18, 79);
            lblDisplayName.Name = ResourceStringLoader.GetString(-281644765);
            lblDisplayName.Size = new Size(81, 13);
            lblDisplayName.TabIndex = 2;
            lblDisplayName.Text = ResourceStringLoader.GetString(-281644756);
            // 
            // lblNewPassword
            // 
            lblNewPassword.AutoSize = true;
            lblNewPassword.Location = new Point(18, 145);
            lblNewPassword.Name = ResourceStringLoader.GetString(-281644799);
            lblNewPassword.Size = new Size(136, 13);
            lblNewPassword.TabIndex = 6;
            lblNewPassword.Text = ResourceStringLoader.GetString(-281644782);
            // 
            // chbReplaceDisplayName
            // 
            chbReplaceDisplayName.AutoSize = true;
            chbReplaceDisplayName.Checked = true;
            chbReplaceDisplayName.CheckState = CheckState.Checked;
            chbReplaceDisplayName.Location = new Point(21, 53);
            chbReplaceDisplayName.Name = ResourceStringLoader.GetString(-281644820);
            chbReplaceDisplayName.Size = new Size(127, 17);
            chbReplaceDisplayName.TabIndex = 4;
            chbReplaceDisplayName.Text = ResourceStringLoader.GetString(-281644850);
            chbReplaceDisplayName.UseVisualStyleBackColor = true;
            chbReplaceDisplayName.CheckedChanged += OnReplaceDisplayNameCheckedChanged;
            // 
            // chbCustomPassword
            // 
            chbCustomPassword.AutoSize = true;
            chbCustomPassword.Location = new Point(21, 119);
            chbCustomPassword.Name = ResourceStringLoader.GetString(-281644889);
            chbCustomPassword.Size = new Size(140, 17);
            chbCustomPassword.TabIndex = 5;
            chbCustomPassword.Text = ResourceStringLoader.GetString(-281644928);
            chbCustomPassword.UseVisualStyleBackColor = true;
            chbCustomPassword.CheckedChanged += OnCustomPasswordCheckedChanged;
            // 
            // pnlLogonHeader
            // 
            pnlLogonHeader.Controls.Add(lblLogonDescription);
            pnlLogonHeader.Dock = DockStyle.Top;
            pnlLogonHeader.Location = new Point(0, 0);
            pnlLogonHeader.Margin = new Padding(0);
            pnlLogonHeader.Name = ResourceStringLoader.GetString(-281644958);
            pnlLogonHeader.Size = new Size(698, 42);
            pnlLogonHeader.TabIndex = 10;
            // 
            // lblLogonDescription
            // 
            lblLogonDescription.Dock = DockStyle.Fill;
            lblLogonDescription.Location = new Point(0, 0);
            lblLogonDescription.Margin = new Padding(3);
            lblLogonDescription.MaximumSize = new Size(0, 50);
            lblLogonDescription.Name = ResourceStringLoader.GetString(-281644945);
            lblLogonDescription.Padding = new Padding(3);
            lblLogonDescription.Size = new Size(698, 42);
            lblLogonDescription.TabIndex = 0;
            lblLogonDescription.Text = ResourceStringLoader.GetString(-281644936);
            lblLogonDescription.TextAlign = ContentAlignment.BottomLeft;
            // 
            // tabPagePolicies
            // 
            tabPagePolicies.Controls.Add(pnlPolicies);
            tabPagePolicies.Controls.Add(pnlPoliciesHeader);
            tabPagePolicies.Location = new Point(4, 22);
            tabPagePolicies.Name = ResourceStringLoader.GetString(-281644967);
            tabPagePolicies.Size = new Size(698, 370);
            tabPagePolicies.TabIndex = 1;
            tabPagePolicies.Text = ResourceStringLoader.GetString(-281645005);
            tabPagePolicies.UseVisualStyleBackColor = true;
            // 
            // pnlPolicies
            // 
            pnlPolicies.Controls.Add(tvwPolicies);
            pnlPolicies.Dock = DockStyle.Fill;
            pnlPolicies.Location = new Point(0, 42);
            pnlPolicies.Name = ResourceStringLoader.GetString(-281645051);
            pnlPolicies.Size = new Size(698, 328);
            pnlPolicies.TabIndex = 1;
            // 
            // tvwPolicies
            // 
            tvwPolicies.CheckBoxes = true;
            tvwPolicies.Dock = DockStyle.Fill;
            tvwPolicies.Location = new Point(0, 0);
            tvwPolicies.Name = ResourceStringLoader.GetString(-281645034);
            tvwPolicies.ShowPlusMinus = false;
            tvwPolicies.Size = new Size(698, 328);
            tvwPolicies.TabIndex = 0;
            tvwPolicies.AfterCheck += OnPolicyAfterCheck;
            tvwPolicies.BeforeSelect += OnBeforeTreeNodeSelect;
            // 
            // pnlPoliciesHeader
            // 
            pnlPoliciesHeader.Controls.Add(pnlPoliciesReset);
            pnlPoliciesHeader.Controls.Add(lblPoliciesDescription);
            pnlPoliciesHeader.Dock = DockStyle.Top;
            pnlPoliciesHeader.Location = new Point(0, 0);
            pnlPoliciesHeader.Name = ResourceStringLoader.GetString(-281645115);
            pnlPoliciesHeader.Size = new Size(698, 42);
            pnlPoliciesHeader.TabIndex = 0;
            // 
            // pnlPoliciesReset
            // 
            pnlPoliciesReset.Controls.Add(btResetPolicies);
            pnlPoliciesReset.Dock = DockStyle.Right;
            pnlPoliciesReset.Location = new Point(565, 0);
            pnlPoliciesReset.Name = ResourceStringLoader.GetString(-281644055);
            pnlPoliciesReset.Size = new Size(133, 42);
            pnlPoliciesReset.TabIndex = 3;
            // 
            // btResetPolicies
            // 
            btResetPolicies.Location = new Point(9, 13);
            btResetPolicies.Name = ResourceStringLoader.GetString(-281644038);
            btResetPolicies.Size = new Size(119, 23);
            btResetPolicies.TabIndex = 2;
            btResetPolicies.Text = ResourceStringLoader.GetString(-281644071);
            btResetPolicies.UseVisualStyleBackColor = true;
            btResetPolicies.Click += OnButtonResetPolicyClicked;
            // 
            // lblPoliciesDescription
            // 
            lblPoliciesDescription.Dock = DockStyle.Fill;
            lblPoliciesDescription.Location = new Point(0, 0);
            lblPoliciesDescription.MaximumSize = new Size(0, 50);
            lblPoliciesDescription.Name = ResourceStringLoader.GetString(-281644106);
            lblPoliciesDescription.Padding = new Padding(3);
            lblPoliciesDescription.Size = new Size(698, 42);
            lblPoliciesDescription.TabIndex = 0;
            lblPoliciesDescription.Text = ResourceStringLoader.GetString(-281644157);
            lblPoliciesDescription.TextAlign = ContentAlignment.BottomLeft;
            // 
            // tabPageDrives
            // 
            tabPageDrives.Controls.Add(pnlDrives);
            tabPageDrives.Controls.Add(pnlDrivesHeader);
            tabPageDrives.Location = new Point(4, 22);
            tabPageDrives.Name = ResourceStringLoader.GetString(-281644131);
            tabPageDrives.Size = new Size(698, 370);
            tabPageDrives.TabIndex = 2;
            tabPageDrives.Text = ResourceStringLoader.GetString(-281644165);
            tabPageDrives.UseVisualStyleBackColor = true;
            // 
            // pnlDrives
            // 
            pnlDrives.Controls.Add(clbDrives);
            pnlDrives.Dock = DockStyle.Fill;
            pnlDrives.Location = new Point(0, 42);
            pnlDrives.Name = ResourceStringLoader.GetString(-281644207);
            pnlDrives.Size = new Size(698, 328);
            pnlDrives.TabIndex = 13;
            // 
            // clbDrives
            // 
            clbDrives.Dock = DockStyle.Fill;
            clbDrives.FormattingEnabled = true;
            clbDrives.Location = new Point(0, 0);
            clbDrives.Name = ResourceStringLoader.GetString(-281644253);
            clbDrives.Size = new Size(698, 328);
            clbDrives.TabIndex = 11;
            clbDrives.ItemCheck += OnDrivesItemCheck;
            // 
            // pnlDrivesHeader
            // 
            pnlDrivesHeader.Controls.Add(pnlDrivesReset);
            pnlDrivesHeader.Controls.Add(lblDrivesDescription);
            pnlDrivesHeader.Dock = DockStyle.Top;
            pnlDrivesHeader.Location = new Point(0, 0);
            pnlDrivesHeader.Name = ResourceStringLoader.GetString(-281644288);
            pnlDrivesHeader.Size = new Size(698, 42);
            pnlDrivesHeader.TabIndex = 12;
            // 
            // pnlDrivesReset
            // 
            pnlDrivesReset.Controls.Add(btResetDrives);
            pnlDrivesReset.Dock = DockStyle.Right;
            pnlDrivesReset.Location = new Point(565, 0);
            pnlDrivesReset.Name = ResourceStringLoader.GetString(-281644270);
            pnlDrivesReset.Size = new Size(133, 42);
            pnlDrivesReset.TabIndex = 4;
            // 
            // btResetDrives
            // 
            btResetDrives.Location = new Point(9, 13);
            btResetDrives.Name = ResourceStringLoader.GetString(-281644260);
            btResetDrives.Size = new Size(119, 23);
            btResetDrives.TabIndex = 2;
            btResetDrives.Text = ResourceStringLoader.GetString(-281644071);
            btResetDrives.UseVisualStyleBackColor = true;
            btResetDrives.Click += OnButtonResetDriveSettings;
            // 
            // lblDrivesDescription
            // 
            lblDrivesDescription.Dock = DockStyle.Fill;
            lblDrivesDescription.Location = new Point(0, 0);
            lblDrivesDescription.Margin = new Padding(3);
            lblDrivesDescription.MaximumSize = new Size(0, 50);
            lblDrivesDescription.Name = ResourceStringLoader.GetString(-281644345);
            lblDrivesDescription.Padding = new Padding(3);
            lblDrivesDescription.Size = new Size(698, 42);
            lblDrivesDescription.TabIndex = 0;
            lblDrivesDescription.Text = ResourceStringLoader.GetString(-281644336);
            lblDrivesDescription.TextAlign = ContentAlignment.BottomLeft;
            // 
            // tabPageDirectoryAccess
            // 
            tabPageDirectoryAccess.Controls.Add(pnlDirectory);
            tabPageDirectoryAccess.Controls.Add(pnlDirectoryHeader);
            tabPageDirectoryAccess.Location = new Point(4, 22);
            tabPageDirectoryAccess.Name = ResourceStringLoader.GetString(-281644362);
            tabPageDirectoryAccess.Size = new Size(698, 370);
            tabPageDirectoryAccess.TabIndex = 3;
            tabPageDirectoryAccess.Text = ResourceStringLoader.GetString(-281644404);
            tabPageDirectoryAccess.UseVisualStyleBackColor = true;
            // 
            // pnlDirectory
            // 
            pnlDirectory.Controls.Add(dgvDirectoryRight);
            pnlDirectory.Controls.Add(lblFolderSecurityNote);
            pnlDirectory.Controls.Add(pnlDirectoryButtons);
            pnlDirectory.Dock = DockStyle.Fill;
            pnlDirectory.Location = new Point(0, 42);
            pnlDirectory.Name = ResourceStringLoader.GetString(-281644438);
            pnlDirectory.Size = new Size(698, 328);
            pnlDirectory.TabIndex = 9;
            // 
            // dgvDirectoryRight
            // 
            dgvDirectoryRight.AllowUserToAddRows = false;
            dgvDirectoryRight.AllowUserToDeleteRows = false;
            dgvDirectoryRight.AllowUserToResizeColumns = false;
            dgvDirectoryRight.AllowUserToResizeRows = false;
            dgvDirectoryRight.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dgvDirectoryRight.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgvDirectoryRight.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvDirectoryRight.Columns.AddRange(new DataGridViewColumn[]
            {
                colDirectoryPath,
                colDirectoryBrowse,
                colDirectoryRead,
                colDirectoryWrite,
                colDirectoryExecute
            });
            dgvDirectoryRight.Dock = DockStyle.Fill;
            dgvDirectoryRight.Location = new Point(0, 0);
            dgvDirectoryRight.MultiSelect = false;
            dgvDirectoryRight.Name = ResourceStringLoader.GetString(-281644428);
            dgvDirectoryRight.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgvDirectoryRight.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgvDirectoryRight.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvDirectoryRight.ShowCellErrors = false;
            dgvDirectoryRight.ShowEditingIcon = false;
            dgvDirectoryRight.Size = new Size(698, 287);
            dgvDirectoryRight.TabIndex = 8;
            dgvDirectoryRight.CellContentClick += OnDirectoryRightCellContentClick;
            dgvDirectoryRight.CellValueChanged += OnDirectoryRightCellValueChanged;
            dgvDirectoryRight.SelectionChanged += OnDirectoryRightSelectionChanged;
            // 
            // colDirectoryPath
            // 
            colDirectoryPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colDirectoryPath.DataPropertyName = ResourceStringLoader.GetString(-281643171);
            colDirectoryPath.HeaderText = ResourceStringLoader.GetString(-281644457);
            colDirectoryPath.Name = ResourceStringLoader.GetString(-281643171);
            colDirectoryPath.Resizable = DataGridViewTriState.False;
            // 
            // colDirectoryBrowse
            // 
            colDirectoryBrowse.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            directoryBrowseCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            directoryBrowseCellStyle.NullValue = ResourceStringLoader.GetString(-281644511);
            colDirectoryBrowse.DefaultCellStyle = directoryBrowseCellStyle;
            colDirectoryBrowse.HeaderText = string.Empty;
            colDirectoryBrowse.MinimumWidth = 32;
            colDirectoryBrowse.Name = ResourceStringLoader.GetString(-281644497);
            colDirectoryBrowse.Resizable = DataGridViewTriState.False;
            colDirectoryBrowse.Text = ResourceStringLoader.GetString(-281644511);
            colDirectoryBrowse.Width = 32;
            // 
            // colDirectoryRead
            // 
            colDirectoryRead.DataPropertyName = ResourceStringLoader.GetString(-281644484);
            colDirectoryRead.HeaderText = ResourceStringLoader.GetString(-281644533);
            colDirectoryRead.Name = ResourceStringLoader.GetString(-281644484);
            colDirectoryRead.Resizable = DataGridViewTriState.False;
            colDirectoryRead.Width = 51;
            // 
            // colDirectoryWrite
            // 
            colDirectoryWrite.DataPropertyName = ResourceStringLoader.GetString(-281644523);
            colDirectoryWrite.HeaderText = ResourceStringLoader.GetString(-281653791);
            colDirectoryWrite.Name = ResourceStringLoader.GetString(-281644523);
            colDirectoryWrite.Resizable = DataGridViewTriState.False;
            colDirectoryWrite.Width = 50;
            // 
            // colDirectoryExecute
            // 
            colDirectoryExecute.DataPropertyName = ResourceStringLoader.GetString(-281653776);
            colDirectoryExecute.HeaderText = ResourceStringLoader.GetString(-281653822);
            colDirectoryExecute.Name = ResourceStringLoader.GetString(-281653776);
            colDirectoryExecute.Resizable = DataGridViewTriState.False;
            colDirectoryExecute.Width = 64;
            // 
            // lblFolderSecurityNote
            // 
            lblFolderSecurityNote.BackColor = SystemColors.Info;
            lblFolderSecurityNote.BorderStyle = BorderStyle.FixedSingle;
            lblFolderSecurityNote.Dock = DockStyle.Bottom;
            lblFolderSecurityNote.Location = new Point(0, 211);
            lblFolderSecurityNote.Name = ResourceStringLoader.GetString(-281653805);
            lblFolderSecurityNote.Padding = new Padding(6);
            lblFolderSecurityNote.Size = new Size(698, 76);
            lblFolderSecurityNote.TabIndex = 10;
            lblFolderSecurityNote.Text = ResourceStringLoader.GetString(-281653844);
            lblFolderSecurityNote.Visible = false;
            // 
            // pnlDirectoryButtons
            // 
            pnlDirectoryButtons.Controls.Add(btDirectoryRemove);
            pnlDirectoryButtons.Controls.Add(btDirectoryAdd);
            pnlDirectoryButtons.Dock = DockStyle.Bottom;
            pnlDirectoryButtons.Location = new Point(0, 287);
            pnlDirectoryButtons.Name = ResourceStringLoader.GetString(-281653872);
            pnlDirectoryButtons.Size = new Size(698, 41);
            pnlDirectoryButtons.TabIndex = 9;
            // 
            // btDirectoryRemove
            // 
            btDirectoryRemove.Enabled = false;
            btDirectoryRemove.Location = new Point(128, 3);
            btDirectoryRemove.Name = ResourceStringLoader.GetString(-281653918);
            btDirectoryRemove.Size = new Size(119, 23);
            btDirectoryRemove.TabIndex = 1;
            btDirectoryRemove.Text = ResourceStringLoader.GetString(-281653893);
            btDirectoryRemove.UseVisualStyleBackColor = true;
            btDirectoryRemove.Click += OnDirectoryAccessRemoveClicked;
            // 
            // btDirectoryAdd
            // 
            btDirectoryAdd.Location = new Point(3, 3);
            btDirectoryAdd.Name = ResourceStringLoader.GetString(-281653932);
            btDirectoryAdd.Size = new Size(119, 23);
            btDirectoryAdd.TabIndex = 0;
            btDirectoryAdd.Text = ResourceStringLoader.GetString(-281653970);
            btDirectoryAdd.UseVisualStyleBackColor = true;
            btDirectoryAdd.Click += OnAddFolderClicked;
            // 
            // pnlDirectoryHeader
            // 
            pnlDirectoryHeader.Controls.Add(pnlDirectoryReset);
            pnlDirectoryHeader.Controls.Add(lblDirectoryDescription);
            pnlDirectoryHeader.Dock = DockStyle.Top;
            pnlDirectoryHeader.Location = new Point(0, 0);
            pnlDirectoryHeader.Name = ResourceStringLoader.GetString(-281654013);
            pnlDirectoryHeader.Size = new Size(698, 42);
            pnlDirectoryHeader.TabIndex = 10;
            // 
            // pnlDirectoryReset
            // 
            pnlDirectoryReset.Controls.Add(btResetDirectories);
            pnlDirectoryReset.Dock = DockStyle.Right;
            pnlDirectoryReset.Location = new Point(565, 0);
            pnlDirectoryReset.Name = ResourceStringLoader.GetString(-281654004);
            pnlDirectoryReset.Size = new Size(133, 42);
            pnlDirectoryReset.TabIndex = 3;
            // 
            // btResetDirectories
            // 
            btResetDirectories.Location = new Point(9, 13);
            btResetDirectories.Name = ResourceStringLoader.GetString(-281653986);
            btResetDirectories.Size = new Size(119, 23);
            btResetDirectories.TabIndex = 2;
            btResetDirectories.Text = ResourceStringLoader.GetString(-281644071);
            btResetDirectories.UseVisualStyleBackColor = true;
            btResetDirectories.Click += OnButtonResetFolderAccess;
            // 
            // lblDirectoryDescription
            // 
            lblDirectoryDescription.Dock = DockStyle.Fill;
            lblDirectoryDescription.Location = new Point(0, 0);
            lblDirectoryDescription.MaximumSize = new Size(0, 50);
            lblDirectoryDescription.Name = ResourceStringLoader.GetString(-281654020);
            lblDirectoryDescription.Padding = new Padding(3);
            lblDirectoryDescription.Size = new Size(698, 42);
            lblDirectoryDescription.TabIndex = 0;
            lblDirectoryDescription.Text = ResourceStringLoader.GetString(-281654071);
            lblDirectoryDescription.TextAlign = ContentAlignment.BottomLeft;
            // 
            // tabPagePrograms
            // 
            tabPagePrograms.Controls.Add(splitPrograms);
            tabPagePrograms.Controls.Add(pnlProgramsHeader);
            tabPagePrograms.Location = new Point(4, 22);
            tabPagePrograms.Name = ResourceStringLoader.GetString(-281654097);
            tabPagePrograms.Size = new Size(698, 370);
            tabPagePrograms.TabIndex = 4;
            tabPagePrograms.Text = ResourceStringLoader.GetString(-281654130);
            tabPagePrograms.UseVisualStyleBackColor = true;
            // 
            // splitPrograms
            // 
            splitPrograms.Dock = DockStyle.Fill;
            splitPrograms.Location = new Point(0, 42);
            splitPrograms.Name = ResourceStringLoader.GetString(-281654167);
            splitPrograms.Orientation = Orientation.Horizontal;
            splitPrograms.Panel1.Controls.Add(dgvExecutable);
            splitPrograms.Panel2.Controls.Add(dgwCustomApplication);
            splitPrograms.Panel2.Controls.Add(pnlCustomAppHeader);
            splitPrograms.Panel2.Controls.Add(pnlCustomAppButtons);
            splitPrograms.Size = new Size(698, 328);
            splitPrograms.SplitterDistance = 163;
            splitPrograms.TabIndex = 12;
            // 
            // dgvExecutable
            // 
            dgvExecutable.AllowUserToAddRows = false;
            dgvExecutable.AllowUserToDeleteRows = false;
            dgvExecutable.AllowUserToResizeRows = false;
            dgvExecutable.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dgvExecutable.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgvExecutable.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvExecutable.Columns.AddRange(new DataGridViewColumn[]
            {
                colExecutableDenied,
                colExecutableName,
                colExecutableDetails
            });
            dgvExecutable.Dock = DockStyle.Fill;
            dgvExecutable.Location = new Point(0, 0);
            dgvExecutable.MultiSelect = false;
            dgvExecutable.Name = ResourceStringLoader.GetString(-281654205);
            dgvExecutable.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgvExecutable.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgvExecutable.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dgvExecutable.ShowCellErrors = false;
            dgvExecutable.ShowEditingIcon = false;
            dgvExecutable.Size = new Size(698, 163);
            dgvExecutable.TabIndex = 9;
            // 
            // colExecutableDenied
            // 
            colExecutableDenied.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colExecutableDenied.DataPropertyName = ResourceStringLoader.GetString(-281654239);
            colExecutableDenied.HeaderText = ResourceStringLoader.GetString(-281654222);
            colExecutableDenied.MinimumWidth = 50;
            colExecutableDenied.Name = ResourceStringLoader.GetString(-281654270);
            colExecutableDenied.Resizable = DataGridViewTriState.False;
            colExecutableDenied.SortMode = DataGridViewColumnSortMode.Automatic;
            colExecutableDenied.Width = 58;
            // 
            // colExecutableName
            // 
            colExecutableName.DataPropertyName = ResourceStringLoader.GetString(-281654250);
            colExecutableName.HeaderText = ResourceStringLoader.GetString(-281654243);
            colExecutableName.Name = ResourceStringLoader.GetString(-281653265);
            colExecutableName.ReadOnly = true;
            colExecutableName.Width = 72;
            // 
            // colExecutableDetails
            // 
            colExecutableDetails.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colExecutableDetails.DataPropertyName = ResourceStringLoader.GetString(-281653251);
            colExecutableDetails.HeaderText = ResourceStringLoader.GetString(-281653293);
            colExecutableDetails.Name = ResourceStringLoader.GetString(-281653340);
            colExecutableDetails.ReadOnly = true;
            // 
            // dgwCustomApplication
            // 
            dgwCustomApplication.AllowUserToAddRows = false;
            dgwCustomApplication.AllowUserToDeleteRows = false;
            dgwCustomApplication.AllowUserToResizeRows = false;
            dgwCustomApplication.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgwCustomApplication.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgwCustomApplication.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgwCustomApplication.Columns.AddRange(new DataGridViewColumn[]
            {
                colCustomDenied,
                colCustomName,
                colCustomDetails,
                colCustomPath,
                colCustomBrowse
            });
            dgwCustomApplication.Dock = DockStyle.Fill;
            dgwCustomApplication.Location = new Point(0, 42);
            dgwCustomApplication.MultiSelect = false;
            dgwCustomApplication.Name = ResourceStringLoader.GetString(-281653315);
            dgwCustomApplication.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dgwCustomApplication.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgwCustomApplication.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgwCustomApplication.ShowCellErrors = false;
            dgwCustomApplication.Size = new Size(698, 78);
            dgwCustomApplication.TabIndex = 11;
            dgwCustomApplication.CellClick += OnProgramsCellClick;
            dgwCustomApplication.SelectionChanged += OnCustomAppSelectionChanged;
            // 
            // colCustomDenied
            // 
            colCustomDenied.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colCustomDenied.DataPropertyName = ResourceStringLoader.GetString(-281654239);
            colCustomDenied.HeaderText = ResourceStringLoader.GetString(-281654222);
            colCustomDenied.MinimumWidth = 50;
            colCustomDenied.Name = ResourceStringLoader.GetString(-281653403);
            colCustomDenied.Resizable = DataGridViewTriState.False;
            colCustomDenied.Width = 58;
            // 
            // colCustomName
            // 
            colCustomName.DataPropertyName = ResourceStringLoader.GetString(-281654250);
            colCustomName.HeaderText = ResourceStringLoader.GetString(-281654243);
            colCustomName.Name = ResourceStringLoader.GetString(-281653437);
            colCustomName.ReadOnly = true;
            // 
            // colCustomDetails
            // 
            colCustomDetails.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colCustomDetails.DataPropertyName = ResourceStringLoader.GetString(-281653251);
            colCustomDetails.HeaderText = ResourceStringLoader.GetString(-281653293);
            colCustomDetails.Name = ResourceStringLoader.GetString(-281653470);
            // 
            // colCustomPath
            // 
            colCustomPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colCustomPath.DataPropertyName = ResourceStringLoader.GetString(-281643171);
            colCustomPath.HeaderText = ResourceStringLoader.GetString(-281644457);
            colCustomPath.Name = ResourceStringLoader.GetString(-281653504);
            // 
            // colCustomBrowse
            // 
            colCustomBrowse.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            customBrowseCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            customBrowseCellStyle.NullValue = ResourceStringLoader.GetString(-281644511);
            colCustomBrowse.DefaultCellStyle = customBrowseCellStyle;
            colCustomBrowse.HeaderText = string.Empty;
            colCustomBrowse.MinimumWidth = 32;
            colCustomBrowse.Name = "pathDataGridViewTextBoxColumn";
            colCustomBrowse.ReadOnly = true;
            colCustomBrowse.Resizable = DataGridViewTriState.False;
            colCustomBrowse.Text = ResourceStringLoader.GetString(-281644511);
            colCustomBrowse.Width = 32;
            // 
            // pnlCustomAppHeader
            // 
            pnlCustomAppHeader.Controls.Add(lblCustomAppDescription);
            pnlCustomAppHeader.Dock = DockStyle.Top;
            pnlCustomAppHeader.Location = new Point(0, 0);
            pnlCustomAppHeader.Name = ResourceStringLoader.GetString(-281653535);
            pnlCustomAppHeader.Size = new Size(698, 42);
            pnlCustomAppHeader.TabIndex = 14;
            // 
            // lblCustomAppDescription
            // 
            lblCustomAppDescription.Dock = DockStyle.Fill;
            lblCustomAppDescription.Location = new Point(0, 0);
            lblCustomAppDescription.MaximumSize = new Size(0, 50);
            lblCustomAppDescription.Name = ResourceStringLoader.GetString(-281653517);
            lblCustomAppDescription.Padding = new Padding(3);
            lblCustomAppDescription.Size = new Size(698, 42);
            lblCustomAppDescription.TabIndex = 0;
            lblCustomAppDescription.Text = ResourceStringLoader.GetString(-281653507);
            lblCustomAppDescription.TextAlign = ContentAlignment.BottomLeft;
            // 
            // pnlCustomAppButtons
            // 
            pnlCustomAppButtons.Controls.Add(btCustomAppRemove);
            pnlCustomAppButtons.Controls.Add(btCustomAppAdd);
            pnlCustomAppButtons.Dock = DockStyle.Bottom;
            pnlCustomAppButtons.Location = new Point(0, 120);
            pnlCustomAppButtons.Name = ResourceStringLoader.GetString(-281653585);
            pnlCustomAppButtons.Size = new Size(698, 41);
            pnlCustomAppButtons.TabIndex = 12;
            // 
            // btCustomAppRemove
            // 
            btCustomAppRemove.Enabled = false;
            btCustomAppRemove.Location = new Point(128, 3);
            btCustomAppRemove.Name = ResourceStringLoader.GetString(-281653576);
            btCustomAppRemove.Size = new Size(119, 23);
            btCustomAppRemove.TabIndex = 2;
            btCustomAppRemove.Text = ResourceStringLoader.GetString(-281653893);
            btCustomAppRemove.UseVisualStyleBackColor = true;
            btCustomAppRemove.Click += OnCustomAppRemoveClicked;
            // 
            // btCustomAppAdd
            // 
            btCustomAppAdd.Location = new Point(3, 3);
            btCustomAppAdd.Name = ResourceStringLoader.GetString(-281653610);
            btCustomAppAdd.Size = new Size(119, 23);
            btCustomAppAdd.TabIndex = 0;
            btCustomAppAdd.Text = ResourceStringLoader.GetString(-281653970);
            btCustomAppAdd.UseVisualStyleBackColor = true;
            btCustomAppAdd.Click += OnAddApplicationClicked;
            // 
            // pnlProgramsHeader
            // 
            pnlProgramsHeader.Controls.Add(pnlProgramsReset);
            pnlProgramsHeader.Controls.Add(lblProgramsDescription);
            pnlProgramsHeader.Dock = DockStyle.Top;
            pnlProgramsHeader.Location = new Point(0, 0);
            pnlProgramsHeader.Name = ResourceStringLoader.GetString(-281653655);
            pnlProgramsHeader.Size = new Size(698, 42);
            pnlProgramsHeader.TabIndex = 13;
            // 
            // pnlProgramsReset
            // 
            pnlProgramsReset.Controls.Add(btResetPrograms);
            pnlProgramsReset.Dock = DockStyle.Right;
            pnlProgramsReset.Location = new Point(565, 0);
            pnlProgramsReset.Name = ResourceStringLoader.GetString(-281653638);
            pnlProgramsReset.Size = new Size(133, 42);
            pnlProgramsReset.TabIndex = 3;
            // 
            // btResetPrograms
            // 
            btResetPrograms.Location = new Point(9, 13);
            btResetPrograms.Name = ResourceStringLoader.GetString(-281653692);
            btResetPrograms.Size = new Size(119, 23);
            btResetPrograms.TabIndex = 2;
            btResetPrograms.Text = ResourceStringLoader.GetString(-281644071);
            btResetPrograms.UseVisualStyleBackColor = true;
            btResetPrograms.Click += OnButtonResetCommands;
            // 
            // lblProgramsDescription
            // 
            lblProgramsDescription.Dock = DockStyle.Fill;
            lblProgramsDescription.Location = new Point(0, 0);
            lblProgramsDescription.MaximumSize = new Size(0, 50);
            lblProgramsDescription.Name = ResourceStringLoader.GetString(-281653717);
            lblProgramsDescription.Padding = new Padding(3);
            lblProgramsDescription.Size = new Size(698, 42);
            lblProgramsDescription.TabIndex = 0;
            lblProgramsDescription.Text = ResourceStringLoader.GetString(-281653708);
            lblProgramsDescription.TextAlign = ContentAlignment.BottomLeft;
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(pnlSettingsButtons);
            pnlButtons.Controls.Add(pnlDialogButtons);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Location = new Point(0, 396);
            pnlButtons.Name = ResourceStringLoader.GetString(-281645064);
            pnlButtons.Size = new Size(706, 46);
            pnlButtons.TabIndex = 1;
            // 
            // pnlSettingsButtons
            // 
            pnlSettingsButtons.Controls.Add(btSaveSettings);
            pnlSettingsButtons.Controls.Add(btLoadSettings);
            pnlSettingsButtons.Dock = DockStyle.Left;
            pnlSettingsButtons.Location = new Point(0, 0);
            pnlSettingsButtons.Name = ResourceStringLoader.GetString(-281653729);
            pnlSettingsButtons.Size = new Size(199, 46);
            pnlSettingsButtons.TabIndex = 5;
            // 
            // btSaveSettings
            // 
            btSaveSettings.DialogResult = DialogResult.None;
            btSaveSettings.Location = new Point(112, 11);
            btSaveSettings.Name = ResourceStringLoader.GetString(-281654807);
            btSaveSettings.Size = new Size(75, 23);
            btSaveSettings.TabIndex = 3;
            btSaveSettings.Text = "Export Settings";
            btSaveSettings.UseVisualStyleBackColor = true;
            btSaveSettings.Click += BtSaveSettings_Click;
            // 
            // btLoadSettings
            // 
            btLoadSettings.Location = new Point(31, 11);
            btLoadSettings.Name = ResourceStringLoader.GetString(-281654788);
            btLoadSettings.Size = new Size(75, 23);
            btLoadSettings.TabIndex = 2;
            btLoadSettings.Text = "Load Settings";
            btLoadSettings.UseVisualStyleBackColor = true;
            btLoadSettings.Click += BtLoadSettings_Click;
            // 
            // pnlDialogButtons
            // 
            pnlDialogButtons.Controls.Add(btCancel);
            pnlDialogButtons.Controls.Add(btApply);
            pnlDialogButtons.Dock = DockStyle.Right;
            pnlDialogButtons.Location = new Point(507, 0);
            pnlDialogButtons.Name = ResourceStringLoader.GetString(-281654829);
            pnlDialogButtons.Size = new Size(199, 46);
            pnlDialogButtons.TabIndex = 4;
            // 
            // btCancel
            // 
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Location = new Point(112, 11);
            btCancel.Name = ResourceStringLoader.GetString(-281654820);
            btCancel.Size = new Size(75, 23);
            btCancel.TabIndex = 3;
            btCancel.Text = ResourceStringLoader.GetString(-281654861);
            btCancel.UseVisualStyleBackColor = true;
            btCancel.Click += OnButtonCancelClicked;
            // 
            // btApply
            // 
            btApply.Location = new Point(31, 11);
            btApply.Name = ResourceStringLoader.GetString(-281646051);
            btApply.Size = new Size(75, 23);
            btApply.TabIndex = 2;
            btApply.Text = ResourceStringLoader.GetString(-281645076);
            btApply.UseVisualStyleBackColor = true;
            btApply.Click += OnButtonApplyClicked;
            // 
            // ofdChooseApp
            // 
            ofdChooseApp.DefaultExt = ResourceStringLoader.GetString(-281654909);
            ofdChooseApp.Filter = ResourceStringLoader.GetString(-281654897);
            // 
            // ofdLoadSettings
            // 
            ofdLoadSettings.DefaultExt = ResourceStringLoader.GetString(-281654909);
            ofdLoadSettings.Filter = ResourceStringLoader.GetString(-281654937);
            // 
            // sffSaveSettings
            // 
            sffSaveSettings.Filter = ResourceStringLoader.GetString(-281654937);
            // 
            // CustomizableForm
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(706, 442);
            Controls.Add(tabControl);
            Controls.Add(pnlButtons);
            Icon = (Icon) resources.GetObject(ResourceStringLoader.GetString(-281642998));
            Name = ResourceStringLoader.GetString(-281654966);
            StartPosition = FormStartPosition.CenterScreen;
            Text = ResourceStringLoader.GetString(-281654947);
            Load += OnFormLoad;
            tabControl.ResumeLayout(false);
            tabPageLogon.ResumeLayout(false);
            pnlLogon.ResumeLayout(false);
            pnlLogon.PerformLayout();
            pnlLogonHeader.ResumeLayout(false);
            tabPagePolicies.ResumeLayout(false);
            pnlPolicies.ResumeLayout(false);
            pnlPoliciesHeader.ResumeLayout(false);
            pnlPoliciesReset.ResumeLayout(false);
            tabPageDrives.ResumeLayout(false);
            pnlDrives.ResumeLayout(false);
            pnlDrivesHeader.ResumeLayout(false);
            pnlDrivesReset.ResumeLayout(false);
            tabPageDirectoryAccess.ResumeLayout(false);
            pnlDirectory.ResumeLayout(false);
            ((ISupportInitialize) dgvDirectoryRight).EndInit();
            pnlDirectoryButtons.ResumeLayout(false);
            pnlDirectoryHeader.ResumeLayout(false);
            pnlDirectoryReset.ResumeLayout(false);
            tabPagePrograms.ResumeLayout(false);
            splitPrograms.Panel1.ResumeLayout(false);
            splitPrograms.Panel2.ResumeLayout(false);
            ((ISupportInitialize) splitPrograms).EndInit();
            splitPrograms.ResumeLayout(false);
            ((ISupportInitialize) dgvExecutable).EndInit();
            ((ISupportInitialize) dgwCustomApplication).EndInit();
            pnlCustomAppHeader.ResumeLayout(false);
            pnlCustomAppButtons.ResumeLayout(false);
            pnlProgramsHeader.ResumeLayout(false);
            pnlProgramsReset.ResumeLayout(false);
            pnlButtons.ResumeLayout(false);
            pnlSettingsButtons.ResumeLayout(false);
            pnlDialogButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
