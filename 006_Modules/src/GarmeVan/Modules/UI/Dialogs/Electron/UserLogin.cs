/*
 * Login dialog that returns the chosen user; when closed with Ok it logs that user in if needed
 * and records the interactive login before the base close runs.
 */
namespace GarmeVan.Modules.UI.Dialogs.Electron
{
    using Contracts.Sessions;
    using Contracts.UI.Dialogs;
    using GarmeVan.Configuration;
    using Contracts.Logger;

    public class UserLogin : Base.ResultDialog<UserLoginDialogResult>, IUserLoginDialog
    {
        private readonly ILogger logger;
        private readonly LoginDialogSettings settings;

        public UserLogin(ISessions sessions, ILogger logger, GarmeVanConfig config, LoginDialogSettings settings) : base("usp-dialogs-login", config)
        {
            this.logger = logger;
            // A null argument falls back to default settings, so Settings is never null.
            this.settings = settings ?? new LoginDialogSettings();

            BindToSession(sessions.Default);
        }

        public LoginDialogSettings Settings => settings;

        protected override void OnClose(ref UserLoginDialogResult result)
        {
            // A missing result becomes a new one and an Unknown close counts as Cancel, so only an
            // explicit Ok can lead to a login.
            result = result ?? new UserLoginDialogResult();

            if (result.CloseResult == DialogCloseResult.Unknown) result.CloseResult = DialogCloseResult.Cancel;

            // Login user if selected users is not yet logged in.
            if (result.CloseResult == DialogCloseResult.Ok && !result.User.IsLoggedIn)
            {
                result.User.Login();
                logger.Info($"User {result.User.Name} logged in interactively over login dialog", null, GarmeVan.Common.Contracts.Logger.LogType.R8000);
            }

            base.OnClose(ref result);
        }
    }
}
