/*
 * Mouse control over RPC: a settable allowed area and cursor visibility, synthesized button,
 * click, move, wheel and set-position input, and a settable Position expressed in Unit2D.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;
    using GarmeVan.Configuration;
    using GarmeVan.Modules.Contracts.Displays;

    [RPC("garmeVan.io.mouse")]
    public interface IMouse
    {
        [RPC]
        Rectangle AllowedArea { get; set; }

        [RPC]
        bool ShowCursor { get; set; }

        [RPC]
        void SynthesizeButton(int mouseButtonIndex, bool down);

        [RPC]
        void SynthesizeButtonClick(int mouseButtonIndex);

        /// <summary>
        /// SynthesizeMove takes dx and dy offsets, whereas SynthesizeSetPosition takes x and y
        /// coordinates together with an optional display.
        /// </summary>
        [RPC]
        void SynthesizeMove(int dx, int dy);

        [RPC]
        void SynthesizeSetPosition(int x, int y, IDisplay display = null);

        /// <summary>
        /// Simulates mouse wheel events
        /// </summary>
        /// <param name="horizontal">Use the horizontal scroll wheel</param>
        /// <param name="amount">Scroll amount</param>
        [RPC]
        void SynthesizeWheel(bool horizontal, int amount);

        [RPC]
        Unit2D Position { get; set; }
    }
}
