/*
 * Wraps a keyboard-driver service proxy taken from the container's message client, and keeps a
 * local copy of the forbidden key combinations. Reads return the cached array and fetch it from
 * the helper on first use; writes update both the cache and the helper. When the keyboard layouts
 * change, the helper resends the combinations to the driver.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Input;

namespace GarmeVan.Modules.Input
{
    public class KeyboardDriverKeyBlocker : IKeyboardDriverKeyBlocker
    {
        private readonly IGarmeVanServiceKeyboardDriver proxy;

        private readonly KeyboardDriverKeyBlockerHelper impl;

        private KeyboardDriverKeyBlockingCombination[] cachedCombinations;

        public KeyboardDriverKeyBlockingCombination[] ForbiddenCombos
        {
            get
            {
                // Setting null makes the next read fetch from the helper again.
                return cachedCombinations ?? (cachedCombinations = impl.ForbiddenCombos);
            }
            set
            {
                cachedCombinations = value;
                impl.ForbiddenCombos = value;
            }
        }

        public KeyboardDriverKeyBlocker(IContainer container, IKeyboardLayouts layouts)
        {
            proxy = container.Resolve<MessageClient>("MessageClient", IfUnresolved.Throw, null, null).GetProxy<IGarmeVanServiceKeyboardDriver>(null);
            impl = new KeyboardDriverKeyBlockerHelper(proxy);
            layouts.Changed += delegate
            {
                impl.SendCombosToDriver();
            };
        }
    }
}
