/*
 * Describes one key combination: a VirtualKey plus Alt, Ctrl, Shift and Win modifier flags, each
 * false unless set.
 */
namespace GarmeVan.Configuration
{
    public class BrowserKeyboardShortcutKeyCombination
    {
        public bool Alt { get; set; }

        public bool Ctrl { get; set; }

        public bool Shift { get; set; }

        public VirtualKey VirtualKey { get; set; }

        public bool Win { get; set; }
    }
}
