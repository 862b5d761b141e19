using GarmeVan.Modules.Contracts.Input;

namespace GarmeVan.Modules.Input
{
    public class Shortcut : ShortcutBase
    {
        private readonly BaseKeyFilter m_KeyFilter;

        public override bool IsAdvanced
        {
            get
            {
                return false;
            }
        }

        public override VirtualKeyFilter[] Keys
        {
            get
            {
                return null;
            }
        }

        public override BaseKeyFilter KeyFilter
        {
            get
            {
                return this.m_KeyFilter;
            }
        }

        public Shortcut(string name, BaseKeyFilter keyFilter, Keyboard keyboard) : base(name, keyboard)
        {
            this.m_KeyFilter = keyFilter;
        }
    }
}
