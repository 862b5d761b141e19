/*
 * Describes one key input through several optional identifiers and two flags: a character, a scan
 * code, some text, a virtual key, plus Down and Up. Nothing here requires any particular one of
 * them to be set.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepKeyConfig
    {
        private string character;
        /// <summary>
        /// Down and Up both default to false and are independent, so an instance can set either,
        /// both or neither.
        /// </summary>
        private bool down;
        /// <summary>
        /// Nullable, so null means no scan code was given, which is distinct from a scan code of 0.
        /// </summary>
        private double? scanCode;
        private string text;
        private bool up;
        /// <summary>
        /// Also nullable, so null marks an absent virtual key rather than the enum's zero member.
        /// </summary>
        private VirtualKey? virtualKey;

        public string Character
        {
            get
            {
                return character;
            }
            set
            {
                character = value;
            }
        }

        public bool Down
        {
            get
            {
                return down;
            }
            set
            {
                down = value;
            }
        }

        public double? ScanCode
        {
            get
            {
                return scanCode;
            }
            set
            {
                scanCode = value;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public bool Up
        {
            get
            {
                return up;
            }
            set
            {
                up = value;
            }
        }

        public VirtualKey? VirtualKey
        {
            get
            {
                return virtualKey;
            }
            set
            {
                virtualKey = value;
            }
        }
    }
}
