/*
 * Message box on a WPF window whose result is the button that closed it. Its settings reach the
 * window through the container at creation and again before each Show, and an unresolved close is
 * mapped onto a button the settings offer.
 */
namespace GarmeVan.Modules.UI.Dialogs.WPF
{
    using System.Threading.Tasks;
    using System.Windows;

    using Contracts.Sessions;
    using Contracts.UI.Dialogs;
    using Contracts.Windows;
    using Base;
    using DryIoc;
    using JsonRPC;
    using GarmeVan.Configuration;
    using Windows;
    using WPF;

    public class MessageBox : WpfResultDialog<DialogCloseResult, Windows.MessageBox>, IMessageBox
    {
        private readonly MessageBoxSettings settings;

        public MessageBox(IContainer container, Contracts.Windows.IWindows windows, ISessions sessions, GarmeVanConfig config, MessageBoxSettings settings) : base(container, windows, "usp-dialogs-messagebox", config)
        {
            this.settings = settings;

            InitializeWpfDialog();

            // A null or empty session name leaves the dialog unbound; otherwise the named session
            // is looked up and bound.
            if (!string.IsNullOrEmpty(settings.BindToSession)) BindToSession(sessions.GetSessionByName(settings.BindToSession));
        }

        public MessageBoxSettings Settings => settings;

        /// <summary>
        /// The container builds the window with its MessageBoxSettings parameter filled from
        /// Settings rather than from its own registrations.
        /// </summary>
        protected override Windows.MessageBox OnCreateDialog() => container.New<Windows.MessageBox>(Made.Of(parameters: Parameters.Of.Type<MessageBoxSettings>(_ => Settings)));

        protected override void OnClose(ref DialogCloseResult result)
        {
            if (result == DialogCloseResult.Unknown)
            {
                // Try to determine selected dialog button
                result = GetResultByAvailableButton();
            }

            base.OnClose(ref result);
        }

        public override Task<DialogCloseResult> Show()
        {
            wpfDialog?.ReloadSettings(Settings);

            return base.Show();
        }

        private DialogCloseResult GetResultByAvailableButton()
        {
            // Cancel is checked first, then Yes, then Ok, so with Yes and Cancel offered an
            // unresolved close yields Cancel; with none of these flags it stays Unknown.
            if ((Settings.Buttons & MessageBoxButtons.Cancel) == MessageBoxButtons.Cancel) return DialogCloseResult.Cancel;
            if ((Settings.Buttons & MessageBoxButtons.Yes) == MessageBoxButtons.Yes) return DialogCloseResult.Yes;
            if ((Settings.Buttons & MessageBoxButtons.Ok) == MessageBoxButtons.Ok) return DialogCloseResult.Ok;

            return DialogCloseResult.Unknown;
        }
    }
}
