using System;
using System.Globalization;

namespace GarmeVan.VirtualKeyboard.KeyboardLayout
{
    /// <summary>One keyboard layout installed in the OS (an HKL), with its language's names.</summary>
    public class KeyboardLayout
    {
        private readonly CultureInfo culture;

        internal KeyboardLayout(IntPtr handle)
        {
            Handle = handle;
            KeyboardLayoutId = (int)((long)handle & 0xFFFF);
            try
            {
                culture = new CultureInfo(KeyboardLayoutId);
            }
            catch (CultureNotFoundException)
            {
                culture = CultureInfo.InvariantCulture;
            }
        }

        public event Action<KeyboardLayout> Activated;

        public event Action<KeyboardLayout> Deactivated;

        public int KeyboardLayoutId { get; }

        public nint Handle { get; }

        public string TwoLetterISOLanguageName => culture.TwoLetterISOLanguageName;

        public string ThreeLetterISOLanguageName => culture.ThreeLetterISOLanguageName;

        public string NativeName => culture.NativeName;

        public string DisplayText => culture.DisplayName;

        public bool IsActive { get; private set; }

        /// <summary>Makes this layout the input language of this thread and asks the foreground window to switch to it.</summary>
        public void Activate()
        {
            NativeMethods.ActivateKeyboardLayout(Handle, NativeMethods.KLF_ACTIVATE);
            NativeMethods.PostMessage(NativeMethods.GetForegroundWindow(), NativeMethods.WM_INPUTLANGCHANGEREQUEST, IntPtr.Zero, Handle);
        }

        internal void SetActive(bool active)
        {
            if (IsActive == active)
                return;
            IsActive = active;
            (active ? Activated : Deactivated)?.Invoke(this);
        }

        public override string ToString() => DisplayText;
    }
}
