/*
 * Reads facts from Portable Executable files on disk. GetArchitecture parses the headers with a
 * BinaryReader and maps the COFF Machine field to e_ProcessorArchitecture. GetStringResource loads
 * the file as a data-only module and reads a string-table resource by ID. The structs and
 * constants mirror the Windows image layout, and ByteArrayToStructure turns raw bytes into such
 * structs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Dralevio.Common.Win32Api;
using static Dralevio.Common.Win32Api.Kernel32Lib;
using static Dralevio.Common.Win32Api.User32Lib;

namespace Dralevio.Common.Tools
{
    internal static class PEImageHelperKernel
    {
        #region COFF File Header

        /// <summary>
        /// Pack = 1 keeps the native layout with no padding: thirty ushort fields take 60 bytes, so
        /// e_lfanew lies at offset 60 and the whole header is 64 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_DOS_HEADER
        { // DOS .EXE header
            public ushort e_magic;     // Magic number
            public ushort e_cblp;      // Bytes on last page of file
            public ushort e_cp;        // Pages in file
            public ushort e_crlc;      // Relocations
            public ushort e_cparhdr;   // Size of header in paragraphs
            public ushort e_minalloc;  // Minimum extra paragraphs needed
            public ushort e_maxalloc;  // Maximum extra paragraphs needed
            public ushort e_ss;        // Initial (relative) SS value
            public ushort e_sp;        // Initial SP value
            public ushort e_csum;      // Checksum
            public ushort e_ip;        // Initial IP value
            public ushort e_cs;        // Initial (relative) CS value
            public ushort e_lfarlc;    // File address of relocation table
            public ushort e_ovno;      // Overlay number
            public ushort e_res0;      // Reserved words
            public ushort e_res1;      // Reserved words
            public ushort e_res2;      // Reserved words
            public ushort e_res3;      // Reserved words
            public ushort e_oemid;     // OEM identifier (for e_oeminfo)

            public ushort e_oeminfo;   // OEM information; e_oemid specific
            public ushort e_res2_0;    // Reserved words
            public ushort e_res2_1;    // Reserved words
            public ushort e_res2_2;    // Reserved words
            public ushort e_res2_3;    // Reserved words
            public ushort e_res2_4;    // Reserved words
            public ushort e_res2_5;    // Reserved words
            public ushort e_res2_6;    // Reserved words
            public ushort e_res2_7;    // Reserved words
            public ushort e_res2_8;    // Reserved words
            public ushort e_res2_9;    // Reserved words

            public int e_lfanew;      // File address of new exe header
        }

        /// <summary>
        /// COFF file header, 20 bytes with Pack = 1; Machine is its first field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }

        /// <summary>
        /// Models only the four-byte signature and the file header, not the optional header that
        /// follows them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_NT_HEADERS
        {
            public uint Signature;       // Note: NOT an array of char!
            public _IMAGE_FILE_HEADER FileHeader;
        }

        /// <summary>
        /// Values of the Machine field; GetArchitecture maps all of them except CEE, which falls to
        /// Unknown like any other value.
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_I386 = 0x014C;  // Intel 386.
        private const ushort IMAGE_FILE_MACHINE_IA64 = 0x0200;  // Intel Itanium Processor Family (IPF)
        private const ushort IMAGE_FILE_MACHINE_AMD64 = 0x8664;  // AMD64 (K8)
        private const ushort IMAGE_FILE_MACHINE_ALPHA = 0x0184;  // Alpha_AXP
        private const ushort IMAGE_FILE_MACHINE_ARM = 0x01c0;  // ARM Little-Endian
        private const ushort IMAGE_FILE_MACHINE_POWERPC = 0x01F0;  // IBM PowerPC Little-Endian
        private const ushort IMAGE_FILE_MACHINE_ALPHA64 = 0x0284;  // ALPHA64
        private const ushort IMAGE_FILE_MACHINE_CEE = 0xC0EE;  // Will appear in .NET assemblies
        private const ushort IMAGE_DOS_SIGNATURE = 0x5A4D;  // MZ

        #endregion

        /// <summary>
        /// Copies the bytes into a temporary HGlobal block and marshals T from it, so bytes must
        /// hold at least Marshal.SizeOf(T) bytes. If AllocHGlobal throws, ptr is still IntPtr.Zero
        /// and FreeHGlobal does nothing.
        /// </summary>
        private static void ByteArrayToStructure<T>(byte[] bytes, out T result) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, ptr, bytes.Length);
                result = (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Reads the file directly without loading it as a module. A missing file throws from
        /// File.OpenRead, and a file too short for the offsets it reads makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        public static e_ProcessorArchitecture GetArchitecture(string physPath)
        {
            using (var binaryReader = new BinaryReader(File.OpenRead(physPath)))
            {
                var stream = binaryReader.BaseStream;
                // Offset 60 is e_lfanew in the DOS header, which holds the file offset of the NT
                // headers.
                stream.Seek(60, SeekOrigin.Begin);

                var ntHeaderOfs = binaryReader.ReadInt32();

                stream.Seek(ntHeaderOfs, SeekOrigin.Begin);

                // 0x00004550 read little-endian is the byte sequence "PE\0\0", the NT signature;
                // any other value means no PE image at that offset.
                if (binaryReader.ReadUInt32() != 0x00004550)
                    return e_ProcessorArchitecture.Unknown;

                // Machine is the first field of the file header, right after the four-byte
                // signature, so no further seek is needed.
                switch (binaryReader.ReadUInt16())
                {
                    case IMAGE_FILE_MACHINE_I386:
                        return e_ProcessorArchitecture.X86;
                    case IMAGE_FILE_MACHINE_IA64:
                        return e_ProcessorArchitecture.IA64;
                    case IMAGE_FILE_MACHINE_AMD64:
                        return e_ProcessorArchitecture.AMD64;
                    case IMAGE_FILE_MACHINE_ALPHA:
                        return e_ProcessorArchitecture.Alpha;
                    case IMAGE_FILE_MACHINE_ALPHA64:
                        return e_ProcessorArchitecture.Alpha64;
                    case IMAGE_FILE_MACHINE_POWERPC:
                        return e_ProcessorArchitecture.PPC;
                    case IMAGE_FILE_MACHINE_ARM:
                        return e_ProcessorArchitecture.ARM;
                    default:
                        return e_ProcessorArchitecture.Unknown;
                }
            }
        }

        /// <summary>
        /// Loads the file as a data file without resolving imports, so none of its code runs.
        /// Returns null when the module cannot be loaded or when LoadString finds no string with
        /// that ID and returns 0.
        /// </summary>
        public static string GetStringResource(string physPath, int id)
        {
            var moduleHandle = LoadLibraryEx(physPath, IntPtr.Zero, LoadLibraryExFlags.DONT_RESOLVE_DLL_REFERENCES | LoadLibraryExFlags.LOAD_LIBRARY_AS_DATAFILE);
            if (moduleHandle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                var sb = new StringBuilder(1024);
                var rc = LoadString(moduleHandle, (uint)id, sb, sb.Capacity + 1);
                if (rc == 0)
                {
                    return null;
                }
                
                // LoadString returns the number of characters it copied, without the terminator;
                // setting Length to that count trims the builder to exactly that text.
                sb.Length = rc;
                return sb.ToString();
            }
            finally
            {
                // The module handle is released whether LoadString succeeds, returns 0 or throws.
                FreeLibrary(moduleHandle);
            }
        }
    }
}
