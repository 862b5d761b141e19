/*
 * Dialog that can stay loaded between sessions: when config.Ui.PreloadDialogs is on, the end of a
 * session only hides it instead of tying its lifetime to the session.
 */
#region

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.UI.Dialogs;

#endregion

namespace GarmeVan.Modules.UI.Dialogs.Base
{
    public abstract class PreloadableDialog : NoResultDialog, IPreloadableDialog
    {
        private readonly bool forcePreload;

        protected PreloadableDialog(string dialogTypeName, bool forcePreload, GarmeVanConfig config) : base(
            dialogTypeName, config)
        {
            this.forcePreload = forcePreload;
        }

        protected PreloadableDialog(ISessions sessions, GarmeVanConfig config, string dialogTypeName) : this(
            dialogTypeName, false, config)
        {
        }

        public virtual bool ForcePreload => this.forcePreload;

        /// <summary>
        /// With preloading off, the dialog is bound to the session. With it on, it only listens for
        /// SessionEnding and unsubscribes when the resource is removed, so a removed dialog gets no
        /// further calls.
        /// </summary>
        protected void BindVisibilityToSession(ISession session)
        {
            if (!this.config.Ui.PreloadDialogs)
            {
                this.BindToSession(session);
            }
            else
            {
                this.Removed += resource => session.SessionEnding -= this.OnSessionEnding;
                session.SessionEnding += this.OnSessionEnding;
            }
        }

        private void OnSessionEnding()
        {
            if (this.config.Ui.PreloadDialogs)
            {
                this.Hide();
            }
        }
    }
}
