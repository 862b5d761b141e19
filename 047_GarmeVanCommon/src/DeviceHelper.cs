/*
 * Identifies USB serial devices by vendor and product IDs and maps them to COM port numbers. IDs
 * are pulled from device instance strings by regex and packed into one uint, with the vendor in
 * the high 16 bits and the product in the low 16. The port lookups walk the USB enumeration tree
 * under HKEY_LOCAL_MACHINE three levels deep and read each instance's Device Parameters PortName.
 * They keep only ports that SerialPort.GetPortNames currently reports.
 */
using Microsoft.Win32;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace GarmeVan.Common
{
    public static class DeviceHelper
    {
        public static bool TryExtractVendorAndProductId(string deviceId, out string vendorId, out string productId)
        {
            vendorId = null;
            productId = null;

            // The greedy .* allows any text between the parts and makes PID_ match its last
            // occurrence; only four hex digits after each prefix are captured. Example:
            // USB\VID_12AB&PID_34CD\0001 gives 12AB and 34CD.
            var re = new Regex(@"VID_([0-9A-F]{4}).*PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            Match m = re.Match(deviceId);
            if (m.Success)
            {
                vendorId = m.Groups[1].Value;
                productId = m.Groups[2].Value;
                return true;
            }
            return false;
        }
        public static uint GenerateDeviceId(string deviceId)
        {
            if (TryExtractVendorAndProductId(deviceId, out string vendorId, out string productId))
            {
                return GenerateDeviceId(vendorId, productId);
            }
            // Strings without a VID/PID pair are read as a decimal number, so a value produced
            // earlier by this method round-trips; other text makes Convert throw.
            return Convert.ToUInt32(deviceId);
        }
        public static uint GenerateDeviceId(string vendorId, string productId)
        {
            // Example: 12AB and 34CD give 0x12AB0000 | 0x34CD = 0x12AB34CD. A vendor ID of 0x8000
            // or more shifts into the int sign bit, and the uint cast keeps the same bits under
            // default unchecked arithmetic.
            return (uint)((Convert.ToInt32(vendorId, 16) << 16) | (Convert.ToInt32(productId, 16)));
        }
        public static uint GenerateDeviceId(IDeviceIdentificator info)
        {
            info = new DeviceIdentificator(info);
            return (uint)((Convert.ToInt32(info.VendorId, 16) << 16) | (Convert.ToInt32(info.ProductId, 16)));
        }
        public static DeviceIdentificator[] GetDeviceIdentificators(byte comPort)
        {
            string comPortStr = $"COM{comPort}";
            // Unlike the pattern above, this one needs & directly between the two parts, and it is
            // matched against the second-level key names.
            Regex VIDPIDRegex = new Regex(@"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            List<DeviceIdentificator> deviceIdentificators = new List<DeviceIdentificator>();

            using (RegistryKey USBKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                foreach (string vendorAndProductIdStr in USBKey.GetSubKeyNames())
                {
                    using (RegistryKey USBPNPKey = USBKey.OpenSubKey(vendorAndProductIdStr))
                    {
                        foreach (string serialNumberStr in USBPNPKey.GetSubKeyNames())
                        {
                            Match match = VIDPIDRegex.Match(serialNumberStr);
                            if (match.Success)
                            {
                                using (RegistryKey serialNumberKey = USBPNPKey.OpenSubKey(serialNumberStr))
                                {
                                    foreach (string subkeyStr in serialNumberKey.GetSubKeyNames())
                                    {
                                        using (RegistryKey subkey = serialNumberKey.OpenSubKey(subkeyStr))
                                        using (RegistryKey sk = subkey.OpenSubKey(@"Device Parameters"))
                                        {
                                            string portName = (string)sk.GetValue(@"PortName");
                                            // The PortName must equal COMn exactly and the port
                                            // must currently exist, so a port recorded in the
                                            // registry but not present now is skipped. Each
                                            // matching instance adds one entry, so the array can
                                            // hold several.
                                            if (portName == comPortStr && SerialPort.GetPortNames().Contains(portName))
                                            {
                                                string vendorId = match.Groups[1].Value;
                                                string productId = match.Groups[2].Value;
                                                deviceIdentificators.Add(new DeviceIdentificator(vendorId, productId, comPort));
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return deviceIdentificators.ToArray();
        }

        public static byte[] GetComPorts()
        {
            // Strips COM from each name and parses the rest; byte.Parse throws if what remains
            // isn't a whole number from 0 to 255.
            return SerialPort.GetPortNames().Select(a => byte.Parse(a.Replace("COM", string.Empty))).ToArray();
        }
        public static byte[] GetComPorts(IDeviceIdentificator info)
        {
            // A set ComPort wins and is returned without checking that it exists; with neither ID
            // set, every present port is returned.
            if (info.ComPort != null) { return new byte[] { info.ComPort.Value }; }
            if (info.VendorId == null && info.ProductId == null)
            {
                return GetComPorts();
            }
            info = new DeviceIdentificator(info);
            // The IDs are placed into the pattern text directly and can match anywhere in the key
            // name.
            Regex VIDPIDRegex = new Regex(@"VID_" + info.VendorId + @"&PID_" + info.ProductId, RegexOptions.IgnoreCase);
            List<byte> comPorts = new List<byte>();
            using (RegistryKey USBKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                foreach (string vendorAndProductIdStr in USBKey.GetSubKeyNames())
                {
                    using (RegistryKey USBPNPKey = USBKey.OpenSubKey(vendorAndProductIdStr))
                    {
                        foreach (string serialNumberStr in USBPNPKey.GetSubKeyNames())
                        {
                            if (VIDPIDRegex.Match(serialNumberStr).Success)
                            {
                                using (var serialNumberKey = USBPNPKey.OpenSubKey(serialNumberStr))
                                {
                                    foreach (string subkeyStr in serialNumberKey.GetSubKeyNames())
                                    {
                                        using (var subkey = serialNumberKey.OpenSubKey(subkeyStr))
                                        using (var sk = subkey.OpenSubKey(@"Device Parameters"))
                                        {
                                            string portName = (string)sk.GetValue(@"PortName");

                                            // Any non-empty port present on the system counts
                                            // here, with no comparison to a requested port. Names
                                            // that don't parse to a byte after removing COM are
                                            // skipped, and the same port can be added more than
                                            // once.
                                            if (!string.IsNullOrEmpty(portName) && SerialPort.GetPortNames().Contains(portName))
                                            {
                                                if (byte.TryParse(portName.Replace("COM", string.Empty),
                                                    out byte port))
                                                {
                                                    comPorts.Add(port);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return comPorts.ToArray();
        }
    }
}
