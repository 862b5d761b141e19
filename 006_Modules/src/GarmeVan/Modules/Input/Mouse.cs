using System;
using System.Windows.Forms;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Hook;

namespace GarmeVan.Modules.Input
{
    /// <summary>
    /// The mouse module (RPC garmeVan.io.mouse): cursor confinement, cursor visibility (through the native hook),
    /// the cursor position and input synthesis over <see cref="MouseSynthesizer"/>.
    /// </summary>
    public class Mouse : IMouse
    {
        private readonly MouseSynthesizer synthesizer = new MouseSynthesizer();
        private readonly NativeInterProcessHook hook;
        private GarmeVan.Configuration.Rectangle allowedArea;
        private bool showCursor = true;

        public Mouse(NativeInterProcessHook hook)
        {
            this.hook = hook;
        }

        public GarmeVan.Configuration.Rectangle AllowedArea
        {
            get => allowedArea;
            set
            {
                allowedArea = value;
                Cursor.Clip = value.IsEmpty ? System.Drawing.Rectangle.Empty : new System.Drawing.Rectangle(value.Left, value.Top, value.Width, value.Height);
            }
        }

        public bool ShowCursor
        {
            get => showCursor;
            set
            {
                showCursor = value;
                using (hook.BeginEditConfiguration(out var configuration))
                {
                    configuration.HideCursor = !value;
                }
            }
        }

        /// <summary>The cursor position in pixels; a position set in another mode is converted to pixels first.</summary>
        public Unit2D Position
        {
            get
            {
                var position = Cursor.Position;
                return new Unit2D(position.X, position.Y, UnitMode.Pixel, MonitorReference.None);
            }
            set
            {
                var pixels = value.ToPixels();
                Cursor.Position = new System.Drawing.Point((int)pixels.X, (int)pixels.Y);
            }
        }

        public void SynthesizeButton(int mouseButtonIndex, bool down)
        {
            synthesizer.Button(mouseButtonIndex, down);
        }

        public void SynthesizeButtonClick(int mouseButtonIndex)
        {
            synthesizer.Button(mouseButtonIndex, true);
            synthesizer.Button(mouseButtonIndex, false);
        }

        public void SynthesizeMove(int dx, int dy)
        {
            synthesizer.Move(dx, dy);
        }

        /// <summary>Moves the cursor to (x, y), relative to the display when one is given; SendInput takes 0..65535 over the virtual screen.</summary>
        public void SynthesizeSetPosition(int x, int y, IDisplay display = null)
        {
            if (display != null)
            {
                x += display.Bounds.Left;
                y += display.Bounds.Top;
            }

            var screen = SystemInformation.VirtualScreen;
            synthesizer.SetPosition(
                (int)((x - screen.Left) * 65535L / Math.Max(1, screen.Width - 1)),
                (int)((y - screen.Top) * 65535L / Math.Max(1, screen.Height - 1)));
        }

        public void SynthesizeWheel(bool horizontal, int amount)
        {
            synthesizer.Wheel(horizontal, amount);
        }
    }
}
