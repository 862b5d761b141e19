using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GarmeVan.VirtualKeyboard.KeyboardLayout
{
    /// <summary>
    /// The OS keyboard layouts: installed, default, the one of the foreground thread (polled), and Changed when it
    /// switches or a layout is added.
    /// </summary>
    public class KeyboardLayouts : IDisposable
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);
        private readonly object syncRoot = new object();
        private readonly List<KeyboardLayout> layouts = new List<KeyboardLayout>();
        private readonly Timer timer;
        private KeyboardLayout current;

        public KeyboardLayouts()
        {
            Refresh();
            current = Find(KeyInfo.GetKeyboardLayoutOfForegroundThread());
            current?.SetActive(true);
            timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
        }

        public event Action<KeyboardLayout> Changed;

        public KeyboardLayout[] Installed
        {
            get
            {
                lock (syncRoot)
                    return layouts.ToArray();
            }
        }

        /// <summary>The first layout the OS lists (its default input language comes first).</summary>
        public KeyboardLayout Default => Installed.FirstOrDefault();

        public KeyboardLayout Current
        {
            get => Find(KeyInfo.GetKeyboardLayoutOfForegroundThread()) ?? current;
            set => (value ?? Default)?.Activate();
        }

        public KeyboardLayout FindByIsoName(string iso)
        {
            return Installed.FirstOrDefault(l => string.Equals(l.TwoLetterISOLanguageName, iso, StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(l.ThreeLetterISOLanguageName, iso, StringComparison.OrdinalIgnoreCase));
        }

        private KeyboardLayout Find(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (syncRoot)
            {
                var layout = layouts.FirstOrDefault(l => l.Handle == handle);
                if (layout == null)
                    layouts.Add(layout = new KeyboardLayout(handle));
                return layout;
            }
        }

        private void Refresh()
        {
            var count = NativeMethods.GetKeyboardLayoutList(0, null);
            var handles = new IntPtr[Math.Max(count, 0)];
            NativeMethods.GetKeyboardLayoutList(handles.Length, handles);
            foreach (var handle in handles)
                Find(handle);
        }

        private void Poll()
        {
            try
            {
                var layout = Find(KeyInfo.GetKeyboardLayoutOfForegroundThread());
                if (layout == null || layout == current)
                    return;
                var old = current;
                current = layout;
                old?.SetActive(false);
                layout.SetActive(true);
                Changed?.Invoke(layout);
            }
            catch (Exception)
            {
                // no OS keyboard layouts to read (host edge): nothing changes
                timer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
