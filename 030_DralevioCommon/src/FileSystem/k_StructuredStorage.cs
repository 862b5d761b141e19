using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Dralevio.Common.Win32Api;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// The OLE property sets of a file (structured storage or NTFS property sets), read through
    /// IPropertySetStorage: each supported e_FileProperty is one property id of a format id.
    /// </summary>
    [ComVisible(false)]
    public class k_StructuredStorage : IDisposable
    {
        private const uint STGM_READ = 0x0, STGM_READWRITE = 0x2, STGM_SHARE_EXCLUSIVE = 0x10, STGM_SHARE_DENY_WRITE = 0x20;
        private const int STGFMT_ANY = 4;
        private const uint PRSPEC_PROPID = 1;

        private static readonly Dictionary<e_FileProperty, KeyValuePair<Guid, uint>> mk_PropertyMap = new Dictionary<e_FileProperty, KeyValuePair<Guid, uint>>
        {
            { e_FileProperty.AudioChannelCount, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_AudioSummaryInformation, 7) },
            { e_FileProperty.AudioSampleRate, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_AudioSummaryInformation, 5) },
            { e_FileProperty.AudioSampleSize, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_AudioSummaryInformation, 6) },
            { e_FileProperty.MediaDuration, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_AudioSummaryInformation, 3) },
            { e_FileProperty.VideoCompression, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_VideoSummaryInformation, 10) },
            { e_FileProperty.VideoTotalBitrate, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_VideoSummaryInformation, 43) },
            { e_FileProperty.VideoFrameWidth, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_VideoSummaryInformation, 3) },
            { e_FileProperty.VideoFrameHeight, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_VideoSummaryInformation, 4) },
            { e_FileProperty.ImageWidth, new KeyValuePair<Guid, uint>(k_FormatId.FMTID_ImageSummaryInformation, 13) },
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct PROPSPEC
        {
            public uint ulKind;
            public IntPtr propid;
        }

        [ComImport, Guid("00000138-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyStorage
        {
            [PreserveSig] int ReadMultiple(uint cpspec, [MarshalAs(UnmanagedType.LPArray)] PROPSPEC[] rgpspec, IntPtr rgpropvar);
        }

        [ComImport, Guid("0000013A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertySetStorage
        {
            [PreserveSig] int Create(ref Guid rfmtid, IntPtr pclsid, uint grfFlags, uint grfMode, out IPropertyStorage ppprstg);
            [PreserveSig] int Open(ref Guid rfmtid, uint grfMode, out IPropertyStorage ppprstg);
        }

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int StgOpenStorageEx(string pwcsName, uint grfMode, int stgfmt, uint grfAttrs, IntPtr pStgOptions,
            IntPtr reserved2, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertySetStorage ppObjectOpen);

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear(IntPtr pvar);

        private IPropertySetStorage mk_Storage;

        public k_StructuredStorage(string as_Path, bool ab_ReadOnly)
        {
            Guid lr_Iid = Ole32Lib.IID_IPropertySetStorage;
            uint lui_Mode = ab_ReadOnly ? STGM_READ | STGM_SHARE_DENY_WRITE : STGM_READWRITE | STGM_SHARE_EXCLUSIVE;
            int hr = StgOpenStorageEx(as_Path, lui_Mode, STGFMT_ANY, 0, IntPtr.Zero, IntPtr.Zero, ref lr_Iid, out mk_Storage);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>The values of the supported properties (null where the file has none).</summary>
        public IEnumerable<KeyValuePair<e_FileProperty, object>> GetValues(IEnumerable<e_FileProperty> ak_Properties)
        {
            var lk_Values = new List<KeyValuePair<e_FileProperty, object>>();
            foreach (e_FileProperty le_Property in ak_Properties)
            {
                if (mk_PropertyMap.TryGetValue(le_Property, out var lr_Key))
                {
                    lk_Values.Add(new KeyValuePair<e_FileProperty, object>(le_Property, ReadValue(lr_Key.Key, lr_Key.Value)));
                }
            }
            return lk_Values;
        }

        private object ReadValue(Guid ar_FormatId, uint aui_PropertyId)
        {
            if (mk_Storage.Open(ref ar_FormatId, STGM_READ | STGM_SHARE_EXCLUSIVE, out IPropertyStorage lk_Set) != 0)
            {
                return null;
            }
            IntPtr lk_Variant = Marshal.AllocCoTaskMem(32);
            try
            {
                Marshal.Copy(new byte[32], 0, lk_Variant, 32);
                var lk_Spec = new[] { new PROPSPEC { ulKind = PRSPEC_PROPID, propid = new IntPtr(aui_PropertyId) } };
                if (lk_Set.ReadMultiple(1, lk_Spec, lk_Variant) != 0)
                {
                    return null;
                }
                return FromPropVariant(lk_Variant);
            }
            finally
            {
                PropVariantClear(lk_Variant);
                Marshal.FreeCoTaskMem(lk_Variant);
                Marshal.ReleaseComObject(lk_Set);
            }
        }

        /// <summary>The value of a PROPVARIANT of the simple kinds property sets hold.</summary>
        private static object FromPropVariant(IntPtr ak_Variant)
        {
            IntPtr lk_Data = IntPtr.Add(ak_Variant, 8);
            switch ((ushort)Marshal.ReadInt16(ak_Variant))
            {
                case 2: return Marshal.ReadInt16(lk_Data);
                case 3: case 22: return Marshal.ReadInt32(lk_Data);
                case 18: return (ushort)Marshal.ReadInt16(lk_Data);
                case 19: case 23: return (uint)Marshal.ReadInt32(lk_Data);
                case 20: return Marshal.ReadInt64(lk_Data);
                case 21: return (ulong)Marshal.ReadInt64(lk_Data);
                case 11: return Marshal.ReadInt16(lk_Data) != 0;
                case 30: return Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(lk_Data));
                case 31: return Marshal.PtrToStringUni(Marshal.ReadIntPtr(lk_Data));
                case 64: return DateTime.FromFileTimeUtc(Marshal.ReadInt64(lk_Data));
                default: return null;
            }
        }

        public void Dispose()
        {
            if (mk_Storage != null)
            {
                Marshal.ReleaseComObject(mk_Storage);
                mk_Storage = null;
            }
        }
    }
}
