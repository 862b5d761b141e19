/*
 * Groups several key combinations under a single Enabled flag.
 */
namespace GarmeVan.Configuration
{
    public class BrowserKeyboardShortcut
    {
        public bool Enabled { get; set; }

        public BrowserKeyboardShortcutKeyCombination[] Shortcuts { get; set; }
    }
}
