/*
 * Declares an RPC-exposed, disposable keyboard shortcut under "screenReader.shortcut", with its
 * keys, an eat-all-keys flag and a Triggered event whose handler receives the shortcut.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Utility;
using System;

namespace GarmeVan.ScreenReader
{

    [RPC( "screenReader.shortcut" )]
    public interface IShortcut : IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
    {
        [RPC()]
        VirtualKey[] Keys { get; }

        [RPC()]
        bool EatAllKeys { get; }

        [RPC()]
        event KeyboardShortcutTriggeredEventHandler? Triggered;
    }

    public delegate void KeyboardShortcutTriggeredEventHandler( IShortcut shortcut );

}
