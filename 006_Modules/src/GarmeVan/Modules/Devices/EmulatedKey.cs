/*
 * One captured keystroke: its virtual-key code, its scan code, and the text it produced, which may
 * be null.
 */
namespace GarmeVan.Modules.Devices
{
    public class EmulatedKey
    {
        public string Text;

        public long KeyCode;

        public long ScanCode;

        public EmulatedKey(long virtualKeyCode, long scanCode, string text)
        {
            KeyCode = virtualKeyCode;
            ScanCode = scanCode;
            Text = text;
        }
    }
}
