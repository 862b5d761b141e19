/*
 * Declares a toast message over JSON-RPC with settable priority, texts, display duration, colors
 * and auto-width. Show and Close control whether it is displayed, and Clicked reports clicks.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.ToastMessages
{
    [RPC("garmeVan.toastMessages.toastMessage")]
    public interface IToastMessage : IRPCInstance
    {
        [RPC]
        int Priority { get; set; }

        [RPC]
        string Title { get; set; }

        [RPC]
        string Description { get; set; }

        [RPC]
        string SubText { get; set; }

        [RPC]
        float DisplayDurationInSeconds { get; set; }

        [RPC]
        string BackgroundColor { get; set; }

        [RPC]
        string ForegroundColor { get; set; }

        [RPC]
        bool AutoWidth { get; set; }

        [RPC]
        event ToastMessageEventHandler Clicked;

        [RPC]
        void Show();

        /// <summary>
        /// allowFade defaults to false.
        /// </summary>
        [RPC]
        void Close(bool allowFade = false);
    }
}
