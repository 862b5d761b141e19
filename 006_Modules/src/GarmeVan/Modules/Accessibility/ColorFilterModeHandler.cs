/*
 * Keeps a color filter setting that is stored as two registry values, an enabled flag and a filter
 * number. To apply a chosen filter, it writes those values, runs an external process and then
 * writes the earlier values back. The constructor reads the registry once to seed the cached
 * filter. The public ColorFilter enum and the private InternalColorFilter are converted by
 * matching member names, ignoring case. Every access to the cached value goes through one lock,
 * and Dispose runs the process again after any earlier restore.
 */
using System;
using Microsoft.Win32;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Accessibility;

namespace GarmeVan.Modules.Accessibility
{
    public class ColorFilterModeHandler : IDisposable
    {
        private readonly object _lockObject = new object();
        private ColorFilter _colorFilter;

        public ColorFilterModeHandler()
        {
            // If the enabled flag is not 1, the filter is None whatever number is stored.
            _colorFilter = IsEnabled()
                ? ConvertToColorFilterEnum(GetInternalColorFilter())
                : ColorFilter.None;
        }

        private static ColorFilter ConvertToColorFilterEnum(InternalColorFilter value)
        {
            // For example, InternalColorFilter.Protanopia becomes "Protanopia" and then
            // ColorFilter.Protanopia; a name missing from the target enum makes Enum.Parse throw.
            return (ColorFilter)Enum.Parse(typeof(ColorFilter), value.ToString(), true);
        }

        private static InternalColorFilter ConvertToInternalColorFilterEnum(ColorFilter value)
        {
            return (InternalColorFilter)Enum.Parse(typeof(InternalColorFilter), value.ToString(), true);
        }

        /// <summary>
        /// These numbers are what gets written to and read from the registry filter value.
        /// </summary>
        private enum InternalColorFilter
        {
            None = -1,
            Greyscale = 0,
            Invert = 1,
            GreyscaleInverted = 2,
            Deuteranopia = 3,
            Protanopia = 4,
            Tritanopia = 5
        }

        #region IDisposable

        public void Dispose()
        {
            lock (_lockObject)
            {
                ApplyModePs();
            }
        }

        #endregion

        private InternalColorFilter GetInternalColorFilter()
        {
            InternalColorFilter result;
            try
            {
                // GetValue gives the default 0 when the value is missing and null when the key is
                // absent, hence the ?? 0. A non-int value or any other exception falls to the
                // catch, which returns 0, that is Greyscale.
                var keyValue = (int?)Microsoft.Win32.Registry.GetValue(StringResolver.GetString(-1889602961), StringResolver.GetString(-1889602991), 0) ?? 0;
                result = (InternalColorFilter)keyValue;
            }
            catch
            {
                result = default(InternalColorFilter);
            }

            return result;
        }

        private bool IsEnabled()
        {
            bool result;
            try
            {
                var keyValue = (int?)Microsoft.Win32.Registry.GetValue(StringResolver.GetString(-1889602961), StringResolver.GetString(-1889602910), 0) ?? 0;
                // Only exactly 1 counts as enabled; a missing value, any other number or an error
                // gives false.
                result = keyValue == 1;
            }
            catch
            {
                result = default(bool);
            }

            return result;
        }

        public ColorFilter ColorFilter
        {
            get
            {
                lock (_lockObject)
                {
                    return _colorFilter;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    if (ColorFilter == value) return;

                    _colorFilter = value;
                    // For None, the stored filter number is left as it is and only the enabled
                    // flag is cleared.
                    var isEnabled = value != ColorFilter.None;
                    var internalColorFilter = isEnabled
                        ? ConvertToInternalColorFilterEnum(value)
                        : GetInternalColorFilter();

                    // The originals are captured before writing, so the finally block restores
                    // them even if the process fails to start.
                    var originalIsEnabled = IsEnabled();
                    var originalColorFilter = GetInternalColorFilter();
                    SetPsColorFilterIsEnabled(isEnabled, internalColorFilter);
                    try
                    {
                        ApplyModePs();
                    }
                    finally
                    {
                        SetPsColorFilterIsEnabled(originalIsEnabled, originalColorFilter);
                    }
                }
            }
        }

        private void SetPsColorFilterIsEnabled(bool isEnabled, InternalColorFilter internalColorFilter)
        {
            Microsoft.Win32.Registry.SetValue(StringResolver.GetString(-1889602961), StringResolver.GetString(-1889602910),
                isEnabled ? 1 : 0);
            Microsoft.Win32.Registry.SetValue(StringResolver.GetString(-1889602961), StringResolver.GetString(-1889602991), (int)internalColorFilter);
        }

        private void ApplyModePs()
        {
            var info = new System.Diagnostics.ProcessStartInfo();
            info.FileName = StringResolver.GetString(-1889602889);
            info.Arguments = StringResolver.GetString(-1889602942);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

            // Process.Start can return null, in which case there is nothing to wait for. Otherwise
            // WaitForExit blocks the caller, and from the setter or Dispose it does so while
            // holding the lock.
            using (var process = System.Diagnostics.Process.Start(info))
            {
                process?.WaitForExit();
            }
        }
    }
}
