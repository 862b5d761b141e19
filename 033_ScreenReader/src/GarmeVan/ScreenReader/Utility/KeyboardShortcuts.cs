using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.LowLevelHooks;
using Vanara.PInvoke;

namespace GarmeVan.ScreenReader.Utility
{
    /// <summary>
    /// Encapsulates a low level keyboard hook using a <see cref="LowLevelKeyboardHookHandler"/> instance, allowing you to listen for specific key combinations.
    /// </summary>
    public sealed class KeyboardShortcuts : IDisposable
    {
        private LowLevelKeyboardHookHandler lowLevelKeyboardHookHandler;

        /// <summary>
        /// Represents the <see cref="VirtualKey"/> that may be combined with any <see cref="IShortcut.Keys"/> that are registered through <see cref="CreateShortcut"/>.
        /// </summary>
        public VirtualKey ScreenReaderKey;

        /// <summary>
        /// Gets raised when a keyboard shortcut has been executed.
        /// </summary>
        public event KeyboardShortcutTriggeredEventHandler KeyboardShortcutTriggered;

        /// <summary>
        /// Starts listening for keyboard shortcuts.
        /// </summary>
        public void Start(LowLevelKeyboardHookHandler lowLevelKeyboardHookHandler)
        {
            this.lowLevelKeyboardHookHandler = lowLevelKeyboardHookHandler;
            this.lowLevelKeyboardHookHandler.InputReceived += this.OnInputReceived;
        }

        /// <summary>
        /// Stops listening for keyboard shortcuts.
        /// </summary>
        public void Stop()
        {
            if (this.lowLevelKeyboardHookHandler == null)
            {
                return;
            }

            this.lowLevelKeyboardHookHandler.InputReceived -= this.OnInputReceived;
            this.lowLevelKeyboardHookHandler = null;
        }


        /// <summary>
        /// Creates an <see cref="IShortcut"/> that will raise its <see cref="IShortcut.Triggered"/> event when all of its keys are pressed.
        /// </summary>
        /// <param name="needsScreenReaderKey">If true, <see cref="ScreenReaderKey"/> will be combined with <paramref name="keys"/>.</param>
        /// <param name="eatAllKeys">If true, the keys of the shortcut will not be passed to the next hook in the chain.</param>
        /// <param name="keys">
        /// The keys that must all be pressed to trigger the shortcut.
        /// </param>
        /// <exception cref="System.ArgumentException">Thrown when supplied <paramref name="keys"/> is empty.</exception>
        public IShortcut CreateShortcut(bool needsScreenReaderKey, bool eatAllKeys, params VirtualKey[] keys)
        {
            if (keys.Length == 0)
            {
                throw new ArgumentException("Cannot create an empty shortcut.", nameof(keys));
            }

            if (needsScreenReaderKey)
            {
                keys = new VirtualKey[] { ScreenReaderKey }.Concat(keys).ToArray();
            }

            // Ensure synchronized access
            lock (this.keyboardShortcutsLock)
            {
                var shortcut = new Shortcut(keys.Distinct().ToArray(), eatAllKeys); // Remove duplicate keys
                this.keyboardShortcuts.Add(shortcut);

                return shortcut;
            } // lock
        } // method CreateShortcut

        /// <summary>
        /// Removes a shortcut from the registered shortcuts.
        /// </summary>
        /// <returns>Returns true if <paramref name="shortcut"/> was registered, false otherwise.</returns>
        public bool RemoveShortcut(IShortcut shortcut)
        {
            // Ensure synchronized access
            lock (this.keyboardShortcutsLock)
            {
                if (this.keyboardShortcuts.Remove((Shortcut)shortcut))
                {
                    ((IDisposable)shortcut).Dispose();
                    return true;
                }

                return false;
            } // lock
        } // method RemoveShortcut

        /// <summary>
        /// Gets all registered shortcuts.
        /// </summary>
        public IShortcut[] Shortcuts
        {
            get
            {
                // Returns a copy.
                lock (this.keyboardShortcutsLock)
                {
                    return this.keyboardShortcuts.ToArray();
                }
            } // Getter
        } // Property Shortcuts


        /// <summary>
        /// Handles input; checks all keyboard shortcuts for viability.
        /// </summary>
        private void OnInputReceived(LowLevelHookHandler<User32.KBDLLHOOKSTRUCT> handler, LowLevelHookWatcherPayload<User32.KBDLLHOOKSTRUCT> e)
        {
            var message = e.Message;

            // Process only keyboard up and down events
            if (message != User32.WindowMessage.WM_KEYDOWN
                && message != User32.WindowMessage.WM_KEYUP
                && message != User32.WindowMessage.WM_SYSKEYDOWN
                && message != User32.WindowMessage.WM_SYSKEYUP)
            {
                return;
            }

            this.ProcessInput(e, out bool shouldEatInput);
            if (!shouldEatInput)
            {
                return;
            }

            e.EatInput();
        } // method OnInputReceived

        /// <summary>
        /// Synchronization lock.
        /// </summary>
        private readonly object keyboardShortcutsLock = new object();
        /// <summary>
        /// The keyboard shortcuts.
        /// </summary>
        private readonly List<Shortcut> keyboardShortcuts = new List<Shortcut>();

        /// <summary>
        /// Handles keyboard input for a specific virtual key.
        /// One input may consist out of two messages. For example: <c>WM_KEYDOWN</c>, <c>WM_KEYUP</c>.
        /// </summary>
        private void ProcessInput(LowLevelHookWatcherPayload<User32.KBDLLHOOKSTRUCT> input, out bool eatInput)
        {
            VirtualKey key = (VirtualKey)input.Data.vkCode;
            bool isKeyDown = input.Message == User32.WindowMessage.WM_KEYDOWN || input.Message == User32.WindowMessage.WM_SYSKEYDOWN;

            eatInput = false;
            lock (this.keyboardShortcutsLock)
            {
                // Eat the input while any shortcut holds the screen reader key pressed, or if the input is the screen reader key itself.
                eatInput = this.keyboardShortcuts.Any(x => x.IsKeyPressed(this.ScreenReaderKey)) || key == this.ScreenReaderKey;

                foreach (Shortcut shortcut in this.keyboardShortcuts)
                {
                    // If the key is depressed, set its state accordingly.
                    if (!isKeyDown)
                    {
                        if (shortcut.OnKeyDepressed(key))
                        {
                            // Eat both the down and up keys if the shortcut registered it
                            if (shortcut.EatAllKeys)
                                eatInput = true;
                        }
                        continue;
                    }

                    // The shortcut only raises its event once all keys have actually been pressed.
                    if (shortcut.OnKeyPressed(key))
                    {
                        // Also eat the key if we need to
                        if (shortcut.EatAllKeys)
                            eatInput = true;
                    }
                } // foreach
            } // lock
        } // method ProcessInput

        public void Dispose()
        {
            this.Stop();
        }


        /// <summary>
        /// Provides a convenient and safe way to create new keyboard shortcuts, and handle its events.
        /// </summary>
        private sealed class Shortcut : JsonRPC.RPCLifeTimeAwareInstance, IShortcut
        {
            /// <summary>
            /// Keys that make up the entire shortcut.
            /// </summary>
            private readonly VirtualKey[] keys;
            /// <summary>
            /// Whether or not to eat the keys to prevent them from being passed to the next thing in the chain.
            /// </summary>
            private readonly bool eatAllKeys;
            private bool invoked;

            /// <summary>
            /// Represents the state of individual keys.
            /// </summary>
            private Dictionary<VirtualKey, bool> state = new Dictionary<VirtualKey, bool>();

            public Shortcut(VirtualKey[] keys, bool eatAllKeys)
            {
                this.keys = keys;
                this.eatAllKeys = eatAllKeys;

                // Prepare dictionary
                foreach (VirtualKey key in keys)
                {
                    this.state.Add(key, false);
                }
            }

            public VirtualKey[] Keys
            {
                get
                {
                    return this.keys;
                }
            }

            public bool EatAllKeys
            {
                get
                {
                    return this.eatAllKeys;
                }
            }

            public event KeyboardShortcutTriggeredEventHandler Triggered;


            /// <summary>
            /// Determines if a key in the shortcut is currently depressed.
            /// </summary>
            /// <returns>True if pressed, otherwise false. If the key doesn't exist in this shortcut, false is returned.</returns>
            public bool IsKeyPressed(VirtualKey key)
            {
                if (!this.state.ContainsKey(key))
                    return false;

                return this.state[key];
            }

            /// <summary>
            /// Sets the state of a key.
            /// </summary>
            /// <returns><c>TRUE</c> if key state modified, <c>FALSE</c> otherwise.</returns>
            public bool OnKeyDepressed(VirtualKey key)
            {
                if (!this.state.ContainsKey(key))
                    return false;

                this.state[key] = false; // set the key depressed
                this.invoked = false; // Also reset the 'sentinal' value so the shortcut can be triggered again.
                return true;
            }

            /// <summary>
            /// Sets the state of a key.
            /// If all keys are pressed, <see cref="Triggered"/> will be invoked.
            /// </summary>
            /// <returns><c>TRUE</c> if key state modified, <c>FALSE</c> otherwise.</returns>
            public bool OnKeyPressed(VirtualKey key)
            {
                if (!this.state.ContainsKey(key))
                    return false;

                this.state[key] = true; // Set pressed

                if (!this.AreAllKeysPressed())
                    return true;

                this.OnTriggered();
                return true;
            }

            /// <summary>
            /// Invokes the <see cref="Triggered"/> event.
            /// </summary>
            private void OnTriggered()
            {
                this.invoked = true; // Prevent the same event from being fired more than once

                // Thread pool the event
                Task.Run(() =>
                {
                    KeyboardShortcutTriggeredEventHandler temp = this.Triggered;
                    temp?.Invoke(this);
                });
            }


            /// <summary>
            /// Determines if the current state of all keys is all <see langword="true"/>.
            /// </summary>
            /// <returns><see langword="true"/> if all keys are pressed and the event has not been raised yet, otherwise <see langword="false"/>.</returns>
            private bool AreAllKeysPressed()
            {
                if (this.invoked)
                    return false;

                // Only return true if all values are true
                return this.state.All(x => x.Value);
            }
        }

    }
}
