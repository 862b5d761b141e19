/*
 * Holds a device's vendor id, product id and optional COM port number, and strips every "0x" from
 * the ids at construction. The copy constructor goes through the main constructor, so copies get
 * the same stripping. ToString renders "VID_x&PID_y" and writes "null" for a missing id.
 */
using System;

namespace GarmeVan.Common
{
    public class DeviceIdentificator : IDeviceIdentificator
    {
        public DeviceIdentificator(IDeviceIdentificator other)
            : this(other.VendorId, other.ProductId, other.ComPort)
        {
        }

        public DeviceIdentificator(string vendorId, string productId, byte? comPort = null)
        {
            // Replace removes every occurrence, not only a leading one: "0x04d8" becomes "04d8". A
            // null id stays null. The public setters skip this step.
            vendorId = vendorId?.Replace("0x", string.Empty);
            productId = productId?.Replace("0x", string.Empty);

            ComPort = comPort;
            VendorId = vendorId;
            ProductId = productId;
        }

        public bool HasComPort { get => ComPort.HasValue; }

        /// <summary>
        /// True when both ids are non-empty or when a port number is set. Both ids alone are
        /// enough, even with no port.
        /// </summary>
        public bool HasSpecificComPort
        {
            get
            {
                if (HasProductAndVendorId)
                    return true;

                return HasComPort;
            }
        }

        public bool HasProductAndVendorId
        {
            get
            {
                if (string.IsNullOrEmpty(VendorId))
                    return false;

                return (!string.IsNullOrEmpty(ProductId));
            }
        }

        public string VendorId { get; set; }
        public string ProductId { get; set; }
        public byte? ComPort { get; set; }

        public override string ToString()
        {
            return "VID_" + (VendorId ?? "null") + "&PID_" + (ProductId ?? "null");
        }
    }
}
