/*
 * Wraps one internal keyboard layout for the module contract and registers the wrapper as an RPC
 * instance. Its properties read through to the internal layout each time, so they always show its
 * current state. Activation events raised by the internal layout are raised again with this
 * wrapper as the argument.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Input;
using System;

namespace GarmeVan.Modules.Input;

public class KeyboardLayout : IKeyboardLayout, IRPCInstance
{
    internal readonly GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout internalLayout;

    public KeyboardLayout(GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout internalKeyboardLayout, IMessageHandler messageHandler)
    {
        internalLayout = internalKeyboardLayout;
        // Registration happens in the constructor, so every wrapper made, including ones made
        // later by KeyboardLayouts, becomes reachable over RPC.
        messageHandler.RegisterInstance(this);
        // These subscriptions connect the internal layout to this wrapper for as long as the
        // internal layout stays alive.
        internalLayout.Activated += OnActivated;
        internalLayout.Deactivated += OnDeactivated;
    }

    public event KeyboardLayoutChangedEventHandler Activated;

    public event KeyboardLayoutChangedEventHandler Deactivated;

    public int KeyboardLayoutId => internalLayout.KeyboardLayoutId;

    public nint Handle => internalLayout.Handle;

    public string TwoLetterISOLanguageName => internalLayout.TwoLetterISOLanguageName;

    public string ThreeLetterISOLanguageName => internalLayout.ThreeLetterISOLanguageName;

    public string NativeName => internalLayout.NativeName;

    public string DisplayText => internalLayout.DisplayText;

    public bool IsActive => internalLayout.IsActive;

    public void Activate()
    {
        internalLayout.Activate();
    }

    private void OnDeactivated(GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout layout)
    {
        // Callers receive the wrapper and not the internal layout that raised the event.
        Deactivated?.Invoke(this);
    }

    private void OnActivated(GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout layout)
    {
        Activated?.Invoke(this);
    }
}
