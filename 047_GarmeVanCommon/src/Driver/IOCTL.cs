/*
 * Packs device type, transfer method, access and function number into a Windows device I/O control
 * code. An optional legacy mode swaps where the method and function values are placed.
 */
namespace GarmeVan.Common.Driver
{
    public class IOCTL
    {
        public readonly DeviceType DeviceType;
        public readonly Method Method;
        public readonly FileAccess FileAccess;
        public readonly int Function;

        private readonly bool useGarmeVanLegacyIOCTL;

        public IOCTL(DeviceType deviceType, Method method, FileAccess fileAccess, int function, bool useGarmeVanLegacyIOCTL = false)
        {
            DeviceType = deviceType;
            Method = method;
            FileAccess = fileAccess;
            Function = function;

            this.useGarmeVanLegacyIOCTL = useGarmeVanLegacyIOCTL;
        }

        /// <summary>
        /// Generate IOCTL code to return to a device driver. Ref http://msdn.microsoft.com/en-us/library/windows/hardware/ff543023(v=vs.85).aspx
        /// </summary>
        /// <returns>IOCTL code</returns>
        public uint Value
        {
            get
            {
                // In legacy mode Method goes into the function field (bits 2 and up) and Function
                // goes into the low two bits.
                if (useGarmeVanLegacyIOCTL)
                    return CTL_CODE((int)DeviceType, (int)Method, Function, (int)FileAccess);

                return CTL_CODE((int)DeviceType, Function, (int)Method, (int)FileAccess);
            }
        }

        private static uint CTL_CODE(int deviceType, int function, int method, int fileAccess)
        {
            // Example: device 0x22, access 0, function 0x800, method 0 gives 0x220000 | 0x2000 =
            // 0x222000. The operands are not masked, so a method above 3 overlaps the function
            // bits.
            return (uint)(((deviceType) << 16) | ((fileAccess) << 14) | ((function) << 2) | (method));
        }
    }
}
