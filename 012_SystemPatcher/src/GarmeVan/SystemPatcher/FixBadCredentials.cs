using System;
using System.Drawing;
using System.Windows.Forms;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.StringTable;
using GarmeVan.Common.User;

namespace GarmeVan.SystemPatcher
{
    /// <summary>
    /// Asks for the kiosk user's current password when the stored credentials are not valid and hands it to the service,
    /// which verifies it and updates the stored credentials. DialogResult.OK only on success.
    /// </summary>
    public sealed class FixBadCredentials : Form
    {
        private readonly IGarmeVanServiceUsers users;
        private readonly IGarmeVanServiceLogger logger;
        private readonly TextBox txbPassword;
        private readonly Label lblError;

        public FixBadCredentials(IGarmeVanServiceUsers users, IGarmeVanServiceLogger logger, StringTable stringTable)
        {
            this.users = users;
            this.logger = logger;
            Text = stringTable.GetString("FixBadCredentials_Caption", null, false);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 130);

            var label = new Label { Text = stringTable.GetString("FixBadCredentials_Text", null, false), Dock = DockStyle.Top, Height = 36 };
            txbPassword = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };
            lblError = new Label { Dock = DockStyle.Top, ForeColor = Color.Red };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.AddRange(new Control[] { lblError, txbPassword, label, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public UserCredentials UserCredentials { get; set; }

        private async void OnOk(object sender, EventArgs e)
        {
            try
            {
                await users.ProvidePassword(UserCredentials, txbPassword.Text).ConfigureAwait(true);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                logger.Error($"SystemPatcher: ProvidePassword failed: '{ex.Message}'.", GarmeVanServiceLogger.LOGTYPEPREFIX_SystemPatcher);
                lblError.Text = ex.Message;
            }
        }
    }
}
