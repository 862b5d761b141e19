using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common
{
    /// <summary>The operating system this process runs on.</summary>
    public static class WindowsOperatingSystem
    {
        public static IOperatingSystem GetForCurrentSystem()
        {
            e_ProcessorArchitecture le_Architecture;
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64: le_Architecture = e_ProcessorArchitecture.AMD64; break;
                case Architecture.X86: le_Architecture = e_ProcessorArchitecture.X86; break;
                case Architecture.Arm: le_Architecture = e_ProcessorArchitecture.ARM; break;
                case Architecture.Arm64: le_Architecture = e_ProcessorArchitecture.ARM64; break;
                default: le_Architecture = e_ProcessorArchitecture.Unknown; break;
            }
            return new k_OperatingSystem(Environment.OSVersion, le_Architecture);
        }
    }
}
