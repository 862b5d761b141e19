using System;
using System.Drawing;
using System.Windows.Forms;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.StringTable;

namespace GarmeVan.SystemPatcher
{
    /// <summary>
    /// Shows the result of the kiosk user's profile access check (issues, changes, SID, profile path); offers a repair
    /// when the service can repair it.
    /// </summary>
    public sealed class ProfileAccessResultForm : Form
    {
        private readonly CheckBox chbRepair;

        public ProfileAccessResultForm(ProfileAccessResult result, StringTable stringTable)
        {
            Text = stringTable.GetString("ProfileAccess_Caption", null, false);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(480, 320);

            var details = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                Text = string.Join(Environment.NewLine,
                    "Valid: " + result.Valid,
                    "SID: " + result.UserSid,
                    "Profile: " + result.ProfilePath,
                    "Issues: " + string.Join(", ", result.Issues),
                    "Changes: " + string.Join(", ", result.Changes))
            };
            chbRepair = new CheckBox
            {
                Text = stringTable.GetString("ProfileAccess_Repair", null, false), Dock = DockStyle.Bottom,
                Visible = result.CanRepair, Checked = result.CanRepair
            };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.AddRange(new Control[] { details, chbRepair, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>True when the user chose the offered repair.</summary>
        public bool RepairRequested => chbRepair.Visible && chbRepair.Checked;
    }
}
