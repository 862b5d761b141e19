/*
 * Base for reaching a kernel device by path. Subclasses supply DriverPath, and each operation
 * opens a new exclusive read/write handle through CreateFile, uses it, and closes it when the
 * SafeHFILE using block ends. IsDriverActive only probes whether the open succeeds. RunIOCTL sends
 * a control code with no input or output buffers.
 */
using System;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;

namespace GarmeVan.Common.Driver
{
    public abstract class Driver
    {
        protected abstract string DriverPath { get; }

        private static SafeHFILE OpenDriver(string driverPath)
        {
            if (string.IsNullOrEmpty(driverPath))
                throw new System.IO.FileNotFoundException("Path to driver is empty.");

            // FileShare.None makes the open fail while another handle holds the device.
            // IsDriverActive then reports false.
            return CreateFile(driverPath, Kernel32.FileAccess.GENERIC_READ | Kernel32.FileAccess.GENERIC_WRITE, System.IO.FileShare.None, null, System.IO.FileMode.Open, FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, HFILE.NULL);
        }

        public bool IsDriverActive
        {
            get
            {
                try
                {
                    using (var driver = OpenDriver(DriverPath))
                    {
                        if (driver.IsInvalid)
                            return false;

                        return true;
                    }
                }
                catch
                {
                    // An empty path or a CreateFile exception also counts as inactive, so this
                    // getter never throws.
                    return false;
                }
            }
        }

        protected void RunIOCTL(IOCTL ioctl)
        {
            using (var driver = OpenDriver())
            {
                if (driver.IsInvalid)
                    throw new System.IO.FileNotFoundException("File or device '" + DriverPath + "' could not be opend.");

                // When Function is zero or negative, DeviceIoControl is not called, and the call
                // only checks that the device opens.
                if (ioctl.Function > 0)
                {
                    if (!Vanara.PInvoke.Kernel32.DeviceIoControl(driver, ioctl.Value))
                        throw new InvalidOperationException("Sending device control to device '" + DriverPath + "' failed.");
                }
            }
        }
        protected SafeHFILE OpenDriver()
        {
            return OpenDriver(this.DriverPath);
        }
    }
}
