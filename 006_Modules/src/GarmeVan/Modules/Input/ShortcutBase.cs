using JsonRPC;
using GarmeVan.Modules.Contracts.Input;
using System;

namespace GarmeVan.Modules.Input
{
    public abstract class ShortcutBase : RPCLifeTimeAwareInstance, IShortcut, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
    {
        private readonly Keyboard m_Keyboard;

        private readonly string m_Name;

        private ShortcutActivatedEventHandler m_Activated;

        public event ShortcutActivatedEventHandler Activated
        {
            add
            {
                ShortcutActivatedEventHandler current = this.m_Activated;
                ShortcutActivatedEventHandler expected;
                do
                {
                    expected = current;
                    ShortcutActivatedEventHandler updated = (ShortcutActivatedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<ShortcutActivatedEventHandler>(ref this.m_Activated, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                ShortcutActivatedEventHandler current = this.m_Activated;
                ShortcutActivatedEventHandler expected;
                do
                {
                    expected = current;
                    ShortcutActivatedEventHandler updated = (ShortcutActivatedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<ShortcutActivatedEventHandler>(ref this.m_Activated, updated, expected);
                }
                while (current != expected);
            }
        }

        public string Name
        {
            get
            {
                return this.m_Name;
            }
        }

        public abstract bool IsAdvanced
        {
            get;
        }

        public abstract VirtualKeyFilter[] Keys
        {
            get;
        }

        public abstract BaseKeyFilter KeyFilter
        {
            get;
        }

        protected ShortcutBase(string name, Keyboard keyboard)
        {
            this.m_Name = name;
            this.m_Keyboard = keyboard;
        }

        public virtual bool MatchesDeviceId(uint deviceId)
        {
            return true;
        }

        public void Remove()
        {
            this.m_Keyboard.RemoveShortcut(this);
        }

        public virtual void FireActivated()
        {
            this.m_Activated?.Invoke(this);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.KeyFilter);
        }
    }
}
