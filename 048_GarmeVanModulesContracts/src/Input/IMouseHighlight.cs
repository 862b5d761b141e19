/*
 * Lifetime-aware mouse highlight with settable visibility, colour string, scale and flash
 * duration, plus Flash and Remove calls.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;

    [RPC("garmeVan.io.mouse.highlight")]
    public interface IMouseHighlight
         : IRPCLifeTimeAwareInstance
    {
        [RPC]
        bool Visible { get; set; }

        [RPC]
        string Color { get; set; }

        [RPC]
        float Scale { get; set; }

        [RPC]
        float FlashDurationInSeconds { get; set; }

        [RPC]
        void Flash();

        /// <summary>
        /// UpdatePosition is the only member whose RPC attribute sets allowInHighSecurityMode to
        /// true.
        /// </summary>
        [RPC(allowInHighSecurityMode: true)]
        void UpdatePosition();

        [RPC]
        void Remove();
    }
}
