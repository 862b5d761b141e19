/*
 * Exposes the installed keyboard layouts through the module contract and keeps one wrapper for
 * each internal layout. Every layout handed out through Default, Current, Installed, FindByIsoName
 * or the Changed event passes through Wrap. Wrap looks up the cached wrapper or creates and stores
 * one, so callers keep getting the same object for the same internal layout. Assigning Current
 * maps a wrapper back to its internal layout.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.Input;

public class KeyboardLayouts : IKeyboardLayouts, IDisposable
{
    internal readonly GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayouts internalLayouts = new();
    /// <summary>
    /// Wrapper cache read and extended under its own lock in Wrap, so each internal layout keeps
    /// one wrapper.
    /// </summary>
    private readonly List<KeyboardLayout> layouts = new();
    private readonly IMessageHandler messageHandler;

    public KeyboardLayouts(IMessageHandler messageHandler)
    {
        this.messageHandler = messageHandler;
        internalLayouts.Changed += OnChanged;
        // Wrappers for layouts present at construction are made up front, and each one registers
        // with the message handler.
        foreach (GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout item in internalLayouts.Installed)
        {
            KeyboardLayout layout = new(item, messageHandler);
            layouts.Add(layout);
        }
    }

    private void OnChanged(GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout layout)
    {
        Changed?.Invoke(Wrap(layout));
    }

    public event KeyboardLayoutChangedEventHandler Changed;

    public IKeyboardLayout Default => Wrap(internalLayouts.Default);

    public IKeyboardLayout Current
    {
        get
        {
            return Wrap(internalLayouts.Current);
        }
        set
        {
            // A value that is not this module's KeyboardLayout, including null, is passed on to
            // the internal collection as null.
            internalLayouts.Current = Unwrap(value);
        }
    }

    public IKeyboardLayout[] Installed => Wrap(internalLayouts.Installed);

    public IKeyboardLayout FindByIsoName(string iso)
    {
        return Wrap(internalLayouts.FindByIsoName(iso));
    }

    public void Dispose()
    {
        // Only the internal collection is disposed, and the cached wrappers stay in the list.
        internalLayouts.Dispose();
    }

    private IKeyboardLayout Wrap(GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout layout)
    {
        if (layout == null)
            return null;
        // The lock keeps two threads wrapping the same new layout from each creating and
        // registering a separate wrapper.
        lock (layouts)
        {
            KeyboardLayout wrapper = layouts.FirstOrDefault(item => item.internalLayout == layout);
            if (wrapper == null)
            {
                // a layout installed after this module was made
                wrapper = new KeyboardLayout(layout, messageHandler);
                layouts.Add(wrapper);
            }
            return wrapper;
        }
    }

    private IKeyboardLayout[] Wrap(GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout[] internalArray)
    {
        return internalArray.Select(Wrap).ToArray();
    }

    private GarmeVan.VirtualKeyboard.KeyboardLayout.KeyboardLayout Unwrap(IKeyboardLayout layout)
    {
        // Only wrappers made by this module carry an internal layout, so any other implementation
        // maps to null.
        if (!(layout is KeyboardLayout keyboardLayout))
            return null;
        return keyboardLayout.internalLayout;
    }
}
