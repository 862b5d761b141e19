using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// Declarations of the ole32.dll / oleaut32.dll functions and COM interfaces the library calls.
    /// </summary>
    public static partial class Ole32Lib
    {
        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        public static readonly Guid IID_IPropertySetStorage = new Guid("0000013A-0000-0000-C000-000000000046");

        [Flags]
        public enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4
        }

        [ComImport, Guid("00000109-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPersistStream
        {
            void GetClassID(out Guid pClassID);
            [PreserveSig] int IsDirty();
            void Load(IStream pStm);
            void Save(IStream pStm, [MarshalAs(UnmanagedType.Bool)] bool fClearDirty);
            void GetSizeMax(out long pcbSize);
        }

        [ComImport, Guid("0002E000-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumGUID
        {
            /// <summary>Returns the number of ids fetched.</summary>
            int Next(int celt, out Guid rgelt);
            void Skip(int celt);
            void Reset();
            IEnumGUID Clone();
        }

        [ComImport, Guid("0002E013-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface ICatInformation
        {
            void EnumCategories(int lcid, [MarshalAs(UnmanagedType.Interface)] out object ppenumCategoryInfo);
            void GetCategoryDesc(ref Guid rcatid, int lcid, [MarshalAs(UnmanagedType.LPWStr)] out string pszDesc);
            IEnumGUID RemoteEnumClassesOfCategories(int cImplemented, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidImpl,
                int cRequired, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidReq);
        }

        [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface ICreateDevEnum
        {
            [PreserveSig] int CreateClassEnumerator(ref Guid clsidDeviceClass, out IEnumMoniker ppEnumMoniker, int dwFlags);
        }

        [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPropertyBag
        {
            [PreserveSig] int Read([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, ref object pVar, IntPtr pErrorLog);
            [PreserveSig] int Write([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, ref object pVar);
        }

        [ComImport, Guid("0002E005-0000-0000-C000-000000000046")]
        public class StdComponentCategoriesMgr
        {
        }

        [ComImport, Guid("62BE5D10-60EB-11D0-BD3B-00A0C911CE86")]
        public class SystemDeviceEnum
        {
        }

        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern IStream CreateStreamOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease);

        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern void OleSaveToStream(IPersistStream pPStm, IStream pStm);

        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object OleLoadFromStream(IStream pStm, ref Guid iidInterface);

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
        public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, string lpszCaption, int cObjects,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown)] object[] ppUnk,
            int cPages, [MarshalAs(UnmanagedType.LPArray)] Guid[] pPageClsID, int lcid, int dwReserved, IntPtr pvReserved);

        [DllImport("ole32.dll")]
        public static extern int CoCreateInstance(ref Guid rclsid, IntPtr pUnkOuter, CLSCTX dwClsContext, ref Guid riid, ref IntPtr ppv);
    }
}
