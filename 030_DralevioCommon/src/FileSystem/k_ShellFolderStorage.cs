/*
 * Reads media metadata for a single file through the Windows shell's folder columns. The
 * constructor resolves the file to a shell folder plus child item, then scans that folder's
 * columns once and keeps those whose property keys appear in the static enum-to-key map. A read
 * looks up the key for a requested property, finds its column, asks the shell for that column's
 * display text and caches the result per key, so every value comes back as a string or null. The
 * object holds COM references and shell item memory, so it must be disposed after use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Dralevio.Collections.Generic;

using Dralevio.Common.Win32Api;
using static Dralevio.Common.Win32Api.Shell32Lib;
using NewPropertyKey = Dralevio.Common.Win32Api.Shell32Lib.PropertyKey;

namespace Dralevio.Common.FileSystem {

    [ComVisible(false)]
    public class k_ShellFolderStorage : IDisposable {
        #region Classes
        /// <summary>
        /// Links one shell column index to the property key it shows and its default column state,
        /// as found by GenerateColumnMapping.
        /// </summary>
        private class k_ColumnMapping {
            public UInt32 mui_Column;
            public NewPropertyKey mr_PropertyKey;
            public SHCOLSTATEF me_State;
        }
        #endregion

        #region Variables
        /// <summary>
        /// HRESULT the shell returns for a column index past the last one; both queries in the
        /// column scan stop on it.
        /// </summary>
        private const Int32 E_ELEMENT_NOT_FOUND = unchecked((Int32)0x80028CA1);

        private static Guid IID_IPropertySetStorage = Ole32Lib.IID_IPropertySetStorage;
        private static Guid FMTID_PropertyStorage = k_FormatId.FMTID_PropertyStorage;
        private static Guid FMTID_SummaryInformation = k_FormatId.FMTID_SummaryInformation;
        private static Guid FMTID_DocSummaryInformation = k_FormatId.FMTID_DocSummaryInformation;
        private static Guid FMTID_UserDefinedProperties = k_FormatId.FMTID_UserDefinedProperties;
        private static Guid FMTID_ImageSummaryInformation = k_FormatId.FMTID_ImageSummaryInformation;
        private static Guid FMTID_AudioSummaryInformation = k_FormatId.FMTID_AudioSummaryInformation;
        private static Guid FMTID_VideoSummaryInformation = k_FormatId.FMTID_VideoSummaryInformation;
        private static Guid FMTID_MediaFileSummaryInformation = k_FormatId.FMTID_MediaFileSummaryInformation;
        private static Guid FMTID_Music = k_FormatId.FMTID_Music;
        private static Guid FMTID_ImageProperties = k_FormatId.FMTID_ImageProperties;

        /// <summary>
        /// Static table filled once by the static constructor; a property with no entry here can
        /// never be read, whatever IsPropertySupported says.
        /// </summary>
        private static Dictionary<e_FileProperty, NewPropertyKey> mk_PropertyMap = new Dictionary<e_FileProperty, NewPropertyKey>();

        /// <summary>
        /// Per-instance cache of values already fetched, keyed by property key; a null entry
        /// records a failed GetDetailsOf so it is not retried.
        /// </summary>
        private Dictionary<NewPropertyKey, Object> mk_LoadedProperties = new Dictionary<NewPropertyKey, Object>();
        /// <summary>
        /// Columns of this file's folder that carry a mapped property, built once in the
        /// constructor.
        /// </summary>
        private List<k_ColumnMapping> mk_ColumnMappings = new List<k_ColumnMapping>();

        /// <summary>
        /// Bounds for IsPropertySupported, which compares enum values, so every member between them
        /// counts as supported even without an entry in mk_PropertyMap.
        /// </summary>
        public const e_FileProperty SupportedMin = e_FileProperty.ImageWidth;
        public const e_FileProperty SupportedMax = e_FileProperty.VideoSampleSize;
        private IShellFolder2 mk_ShellFolder2;
        private IShellFolder mk_DesktopShellFolder;
        /// <summary>
        /// Child item id of the file relative to mk_ShellFolder2, as GetDetailsOf needs it; freed
        /// with FreeCoTaskMem in Dispose.
        /// </summary>
        private IntPtr mr_FileItemPtr;
        /// <summary>
        /// Item id of the file's directory relative to the desktop folder; freed with FreeCoTaskMem
        /// in Dispose.
        /// </summary>
        private IntPtr mr_ItemListPtr;
        #endregion

        #region Static constructor
        public static bool IsPropertySupported(e_FileProperty ae_Property) {
            if (ae_Property < SupportedMin || ae_Property > SupportedMax) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each call adds one enum member; adding the same member twice would make Dictionary.Add
        /// throw during type initialisation. The Guid passed by ref is copied into the key, since
        /// Guid is a value type.
        /// </summary>
        static k_ShellFolderStorage() {
            AddMapping(e_FileProperty.AudioChannelCount, 7, ref FMTID_AudioSummaryInformation);
            AddMapping(e_FileProperty.AudioSampleRate, 5, ref FMTID_AudioSummaryInformation);
            AddMapping(e_FileProperty.AudioSampleSize, 6, ref FMTID_AudioSummaryInformation);
            AddMapping(e_FileProperty.VideoCompression, 10, ref FMTID_VideoSummaryInformation);
            AddMapping(e_FileProperty.MediaDuration, 3, ref FMTID_AudioSummaryInformation);
            AddMapping(e_FileProperty.VideoTotalBitrate, 43, ref FMTID_VideoSummaryInformation);
            AddMapping(e_FileProperty.VideoFrameWidth, 3, ref FMTID_VideoSummaryInformation);
            AddMapping(e_FileProperty.VideoFrameHeight, 4, ref FMTID_VideoSummaryInformation);
            AddMapping(e_FileProperty.ImageWidth, 13, ref FMTID_ImageSummaryInformation);
        }

        private static void AddMapping(e_FileProperty ae_Property, Int32 ai_PropertyId, ref Guid ar_PropertySetGuid) {
            mk_PropertyMap.Add(ae_Property, new NewPropertyKey { fmtid = ar_PropertySetGuid, pid = (UInt32)ai_PropertyId});
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Works in two steps because GetDetailsOf needs an item relative to its own folder: for
        /// "C:\Media\clip.avi" the desktop parses "C:\Media" and binds it to an IShellFolder2,
        /// which then parses "clip.avi". The column mapping is built last because every read
        /// depends on it.
        /// </summary>
        public k_ShellFolderStorage(String as_FilePath) {            
            String ls_FileName = System.IO.Path.GetFileName(as_FilePath);
            String ls_DirectoryPath = System.IO.Path.GetDirectoryName(as_FilePath);

            Shell32Lib.SHGetDesktopFolder(out this.mk_DesktopShellFolder);
            
            var lk_SFGAO = (SFGAO)0;
            UInt32 lui_Eaten = 0;
            this.mk_DesktopShellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, ls_DirectoryPath, ref lui_Eaten, out this.mr_ItemListPtr, ref lk_SFGAO);

            Guid lr_ShellFolderIID = typeof(IShellFolder2).GUID;
            this.mk_ShellFolder2 = this.mk_DesktopShellFolder.BindToObject(this.mr_ItemListPtr, IntPtr.Zero, ref lr_ShellFolderIID) as IShellFolder2;
            this.mk_ShellFolder2.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, ls_FileName, ref lui_Eaten, out this.mr_FileItemPtr, ref lk_SFGAO);

            this.GenerateColumnMapping();
        }
        #endregion

        #region Private methods
        internal void GenerateColumnMapping() {
            // Walks column indexes from zero, stopping at the element-not-found result or after
            // 1000 columns; an index whose state or key query fails in another way is skipped and
            // the scan goes on.
            for (UInt32 lui_Column = 0; lui_Column < 1000; lui_Column++) {
                NewPropertyKey lr_PropKey;
                SHCOLSTATEF le_State;
                var hr = this.mk_ShellFolder2.GetDefaultColumnState(lui_Column, out le_State);
                if (hr == E_ELEMENT_NOT_FOUND) {
                    break;
                }
                if (hr == 0) {
                    hr = this.mk_ShellFolder2.MapColumnToSCID(lui_Column, out lr_PropKey);
                    if (hr == E_ELEMENT_NOT_FOUND) {
                        break;
                    }
                    // Only columns whose key matches a mapped key on both pid and fmtid are kept,
                    // so later lookups search a short list.
                    if ((hr == 0) && mk_PropertyMap.Values.Any(p => p.pid == lr_PropKey.pid && p.fmtid == lr_PropKey.fmtid)) {
                        this.mk_ColumnMappings.Add(new k_ColumnMapping {
                            mui_Column = lui_Column,
                            mr_PropertyKey = lr_PropKey,
                            me_State = le_State
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Groups the property ids and matching enum members of one property set; both lists keep
        /// request order, position by position.
        /// </summary>
        private struct r_PropertyList {
            internal List<UInt32> mk_PropIds;
            internal List<e_FileProperty> mk_Properties;

            internal r_PropertyList(List<uint> ak_PropIds, List<e_FileProperty> ak_Properties) {
                this.mk_PropIds = ak_PropIds;
                this.mk_Properties = ak_Properties;
            }
        }

        /// <summary>
        /// Groups requested properties by the format id of their mapped key and ignores those
        /// without a mapping; VideoFrameWidth and VideoFrameHeight, for example, both land under
        /// the video set with pids 3 and 4.
        /// </summary>
        private static IDictionary<Guid, r_PropertyList> GetMappings(IEnumerable<e_FileProperty> ak_Properties) {
            k_ListDictionary<Guid, r_PropertyList> lk_PropertySetMappings = new k_ListDictionary<Guid, r_PropertyList>();

            NewPropertyKey lr_PropDescKey;
            foreach (e_FileProperty le_TagID in ak_Properties) {
                if (mk_PropertyMap.TryGetValue(le_TagID, out lr_PropDescKey)) {
                    r_PropertyList lr_MappedProperties;
                    if (!lk_PropertySetMappings.TryGetValue(lr_PropDescKey.fmtid, out lr_MappedProperties)) {
                        lr_MappedProperties = new r_PropertyList(new List<UInt32>(), new List<e_FileProperty>());
                        lk_PropertySetMappings.Add(lr_PropDescKey.fmtid, lr_MappedProperties);
                    }
                    // The struct holds only list references, so adding to its lists after it was
                    // stored still updates the entry kept in the dictionary.
                    lr_MappedProperties.mk_PropIds.Add(lr_PropDescKey.pid);
                    lr_MappedProperties.mk_Properties.Add(le_TagID);
                }
            }
            return lk_PropertySetMappings;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Converts the raw value with a plain cast; values read through the shell are display
        /// strings, so T has to accept a String. A successful read whose value is null still
        /// returns true, with default(T).
        /// </summary>
        public Boolean TryGetValue<T>(e_FileProperty ae_Property, out T ak_Value) {
            Object lr_Value;
            var lb_Res = this.TryGetValueRaw(ae_Property, out lr_Value);
            if (!lb_Res || lr_Value == null) {
                ak_Value = default(T);
                return lb_Res;
            }
            ak_Value = (T)lr_Value;
            return lb_Res;
        }

        /// <summary>
        /// Resolves the enum member to a key, the key to a column, and then reads that column's
        /// text for the file; ImageWidth, for example, maps to pid 13 of the image set. Returns
        /// false when there is no mapping, no matching column or a COMException; otherwise true,
        /// even if the value is null.
        /// </summary>
        internal Boolean TryGetValueRaw(e_FileProperty ae_Property, out Object ak_Value) {
            try {
                NewPropertyKey lr_PropKey = new NewPropertyKey();
                if (!mk_PropertyMap.TryGetValue(ae_Property, out lr_PropKey)) {
                    ak_Value = null;
                    return false;
                }

                Object lr_Value = null;
                // A cached key skips the shell call entirely, including a cached null.
                if (!this.mk_LoadedProperties.TryGetValue(lr_PropKey, out lr_Value)) {
                    k_ColumnMapping lk_ColumnMapping = this.mk_ColumnMappings.FirstOrDefault(c => c.mr_PropertyKey.fmtid == lr_PropKey.fmtid && c.mr_PropertyKey.pid == lr_PropKey.pid);
                    if (lk_ColumnMapping == null) {
                        ak_Value = null;
                        return false;
                    }

                    ShellDetails lr_ShellDetails;
                    if (this.mk_ShellFolder2.GetDetailsOf(this.mr_FileItemPtr, lk_ColumnMapping.mui_Column, out lr_ShellDetails) == 0) {
                        // The display text is copied into a 260-character buffer, so StrRetToBuf
                        // limits the result to that size.
                        StringBuilder lk_SB = new StringBuilder(260);
                        Shell32Lib.StrRetToBuf(ref lr_ShellDetails.str, this.mr_FileItemPtr, lk_SB, 260);
                        lr_Value = lk_SB.ToString();
                    }
                    // Stored whether or not GetDetailsOf succeeded, so a failed read is cached as
                    // null; Add cannot collide because the key was just found absent.
                    this.mk_LoadedProperties.Add(lr_PropKey, lr_Value);
                }

                ak_Value = lr_Value;
                return true;
            } catch (COMException ex) {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                ak_Value = null;
                return false;
            }
        }

        /// <summary>
        /// Returns one entry per requested property inside the supported range, in request order,
        /// with null where the read failed or no mapping exists; properties outside the range are
        /// left out entirely.
        /// </summary>
        public IDictionary<e_FileProperty, Object> GetValues(IEnumerable<e_FileProperty> ak_Properties) {
            k_ListDictionary<e_FileProperty, Object> lk_Values = new k_ListDictionary<e_FileProperty, Object>();
            foreach (e_FileProperty le_FileProperty in ak_Properties) {
                if (IsPropertySupported(le_FileProperty)) {
                    Object lr_Value;
                    TryGetValueRaw(le_FileProperty, out lr_Value);
                    lk_Values.Add(new KeyValuePair<e_FileProperty, Object>(le_FileProperty, lr_Value));
                }
            }
            return lk_Values;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The finalizer also runs Dispose; because Dispose nulls or zeroes each field after
        /// releasing it, a second call finds nothing left to release.
        /// </summary>
        ~k_ShellFolderStorage() {
            this.Dispose();
        }

        /// <summary>
        /// Releases both COM folders and frees both item ids; after this the object can no longer
        /// read values.
        /// </summary>
        public void Dispose() {
            if (this.mk_DesktopShellFolder != null) {
                Marshal.ReleaseComObject(this.mk_DesktopShellFolder);
            }
            this.mk_DesktopShellFolder = null;

            if (this.mk_ShellFolder2 != null) {
                Marshal.ReleaseComObject(this.mk_ShellFolder2);
            }
            this.mk_ShellFolder2 = null;
            
            if (this.mr_FileItemPtr != IntPtr.Zero) {
                Marshal.FreeCoTaskMem(this.mr_FileItemPtr);
            }
            this.mr_FileItemPtr = IntPtr.Zero;


            if (this.mr_ItemListPtr != IntPtr.Zero) {
                Marshal.FreeCoTaskMem(this.mr_ItemListPtr);
            }
            this.mr_ItemListPtr = IntPtr.Zero;
        }
        #endregion
    }
}
