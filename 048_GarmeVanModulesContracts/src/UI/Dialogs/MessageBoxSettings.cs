/*
 * Configures a message box: text, buttons, icon, optional button captions, extra key-value
 * settings and a close timeout that defaults to ten seconds.
 */
using System.Collections.Generic;

// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public class MessageBoxSettings
    {
        /// <summary>
        /// Starts as an empty dictionary, so entries can be added without a null check.
        /// </summary>
        public Dictionary<string, string> AdditionalSettings = new Dictionary<string, string>();

        public int AutomaticCloseTimeoutInSeconds = 10;
        public string BindToSession = null;
        public MessageBoxButtons Buttons = MessageBoxButtons.Ok;
        public string CancelButtonStringReplacement;
        public string Details;
        public MessageBoxIcon Icon;

        public string Message;
        public string NoButtonStringReplacement;
        public string OkButtonStringReplacement;

        public bool TopMost = true;

        public string Title;

        public string YesButtonStringReplacement;
    }
}
