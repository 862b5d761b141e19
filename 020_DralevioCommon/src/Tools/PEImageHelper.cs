using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Verschiedene Hilfsmethoden für die Bearbeitung von Image Files
    /// </summary>
    /// <remarks>
    /// für weitere Funktionalität siehe auch
    /// <see cref="http://www.microsoft.com/msdownload/platformsdk/sdkupdate/psdk-full.htm">Platform SDK DLL representation code</see>
    /// </remarks>
    internal static class PEImageHelper
    {
        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_I386</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_I386 = 0x014c;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_IA64</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_IA64 = 0x0200;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_AMD64</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_AMD64 = 0x8664;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_ALPHA</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_ALPHA = 0x0184;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_ARM</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_ARM = 0x01C0;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_POWERPC</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_POWERPC = 0x01F0;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_ALPHA64</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_ALPHA64 = 0x0284;

        /// <summary>
        /// <see href="http://msdn.microsoft.com/library/en-us/debug/base/image_file_machine_i386.asp">IMAGE_FILE_MACHINE_CEE</see>
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_CEE = 0xC0EE;

        /// <summary>
        /// IMAGE_DOS_SIGNATURE
        /// </summary>
        private const ushort IMAGE_DOS_SIGNATURE = 0x5A4D;


        /// <summary>
        /// _IMAGE_DOS_HEADER
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_DOS_HEADER
        {
            public ushort e_magic;
            public ushort e_cblp;
            public ushort e_cp;
            public ushort e_crlc;
            public ushort e_cparhdr;
            public ushort e_minalloc;
            public ushort e_maxalloc;
            public ushort e_ss;
            public ushort e_sp;
            public ushort e_csum;
            public ushort e_ip;
            public ushort e_cs;
            public ushort e_lfarlc;
            public ushort e_ovno;
            public ushort e_res0;
            public ushort e_res1;
            public ushort e_res2;
            public ushort e_res3;
            public ushort e_oemid;
            public ushort e_oeminfo;
            public ushort e_res2_0;
            public ushort e_res2_1;
            public ushort e_res2_2;
            public ushort e_res2_3;
            public ushort e_res2_4;
            public ushort e_res2_5;
            public ushort e_res2_6;
            public ushort e_res2_7;
            public ushort e_res2_8;
            public ushort e_res2_9;
            /// <summary>
            /// Offset from header start to PE header
            /// </summary>
            public int e_lfanew;
        }


        /// <summary>
        /// _IMAGE_FILE_HEADER
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_FILE_HEADER
        {
            /// <summary>
            /// Machine platform identifier. <code>IMAGE_FILE_MACHINE_I386</code>,... see Platform SDK
            /// </summary>
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }

        /// <summary>
        /// _IMAGE_NT_HEADERS
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_NT_HEADERS
        {
            public uint Signature;
            public _IMAGE_FILE_HEADER FileHeader;
        }

        /// <summary>
        /// ByteArrayToStructure
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <param name="result"></param>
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
        /// Ermittelt die Architektur, wie sie im PE Header der Datei codiert ist.
        /// </summary>
        /// <param name="physPath">Datei, die analysiert werden soll</param>
        /// <returns>Entweder eine der PE codierten Architekturen oder auch <b>Unknown</b>, falls Datei nicht existiert oder kein PE File ist</returns>
        public static e_ProcessorArchitecture GetArchitecture(string physPath)
        {
            using (BinaryReader l_reader = new BinaryReader(File.OpenRead(physPath)))
            {
                Stream l_stream = l_reader.BaseStream;
                if (l_stream.Length < 64)
                    return e_ProcessorArchitecture.Unknown;  // too short for a DOS header: not a PE file

                // Move to lfanew field of header
                // Fixed Offset (60)
                l_stream.Seek(60, SeekOrigin.Begin);

                // The offset specifies the number of bytes to seek
                // From our current position we can seek i which equals
                // the file offset where PE header exists.
                int win32HeaderOffset = l_reader.ReadInt32(); //0x000000e0
                if (win32HeaderOffset < 0 || (long)win32HeaderOffset + 6 > l_stream.Length)
                    return e_ProcessorArchitecture.Unknown;  // no PE header inside the file
                l_stream.Seek(win32HeaderOffset, SeekOrigin.Begin);

                // Check for PE Header
                if (l_reader.ReadUInt32() != 0x00004550)
                    return e_ProcessorArchitecture.Unknown;  // not a valid PE file

                // Now we went to machine field (offest 4 in PE header)
                switch (l_reader.ReadUInt16())
                {
                    case IMAGE_FILE_MACHINE_I386:
                        return e_ProcessorArchitecture.Intel;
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
                }

                return e_ProcessorArchitecture.Unknown; // unknown architecture
            }

        }
    }
}
