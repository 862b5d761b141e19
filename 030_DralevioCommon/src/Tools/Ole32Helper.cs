using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using Dralevio.Common.Win32Api;
using static Dralevio.Common.Win32Api.Ole32Lib;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Helper class for marshaling Ole COM objects to this and outside world.
    /// </summary>
    public static class Ole32Helper
    {
        /// <summary>
        /// COM object binary deserialization.
        /// </summary>
        /// <typeparam name="T">Type of object.</typeparam>
        /// <param name="bytes">Serialized data.</param>
        /// <returns>COM object instance.</returns>
        public static T LoadFromStorage<T>(byte[] bytes)
        {
            var hMem = Marshal.AllocHGlobal(bytes.Length);
            var stream = CreateStreamOnHGlobal(hMem, true);
            stream.Write(bytes, bytes.Length, IntPtr.Zero);
            stream.Seek(0, 0, IntPtr.Zero);

            var interfaceIid = typeof(T).GUID;
            return (T)OleLoadFromStream(stream, ref interfaceIid);
        }

        /// <summary>
        /// COM object binary serialization
        /// </summary>
        /// <param name="comObject">COM instance.</param>
        /// <returns>Serialized data.</returns>
        public static byte[] SaveToStorage(object comObject)
        {
            if (!(comObject is IPersistStream))
            {
                throw new ArgumentException("Moniker doesn't support save operation");
            }

            var stream = CreateStreamOnHGlobal(IntPtr.Zero, true);
            OleSaveToStream(comObject as IPersistStream, stream);

            stream.Stat(out var stat, 0);
            var data = new byte[stat.cbSize];
            stream.Seek(0, 0, IntPtr.Zero);
            stream.Read(data, data.Length, IntPtr.Zero);

            return data;
        }

        /// <summary>
        /// Shows system property sheet
        /// </summary>
        /// <param name="parentWnd">Parent Hwnd</param>
        /// <param name="title">Dialog title</param>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="comObject">COM object</param>
        /// <param name="pageIds">Ids of property pages to show</param>
        public static void ShowPropertyPages(IntPtr parentWnd, string title, int x, int y, object comObject, Guid[] pageIds)
        {
            OleCreatePropertyFrame(
                parentWnd,
                x, y,
                title,
                1,
                new object[] { comObject },
                pageIds.Length,
                pageIds,
                0x00000400,
                0,
                IntPtr.Zero);
        }

        /// <summary>
        /// Get all class ids by category id
        /// </summary>
        /// <param name="catId">category id</param>
        /// <returns>all class ids by category id from all available installed categories</returns>
        public static IEnumerable<Guid> GetClassIdsByCategory(Guid catId)
        {
            var catMgr = new StdComponentCategoriesMgr() as ICatInformation;
            var classesEnum = catMgr.RemoteEnumClassesOfCategories(1, new[] { catId }, 0, null);
            catMgr = null;

            classesEnum.Reset();
            while (classesEnum.Next(1, out var clsid) == 1)
            {
                yield return clsid;
            }
        }

        /// <summary>
        /// Create COM instance
        /// </summary>
        /// <param name="clsId">Class id</param>
        /// <param name="interfaceId">Interface Id</param>
        /// <param name="isServer">Is In process server</param>
        /// <returns>Dynamically created object, casts to object represented by interface id specified.</returns>
        public static object CreateComInstance(Guid clsId, Guid interfaceId, bool isServer)
        {
            var ptrInstance = IntPtr.Zero;
            int result = CoCreateInstance(ref clsId, IntPtr.Zero, isServer ? CLSCTX.CLSCTX_INPROC_SERVER : CLSCTX.CLSCTX_INPROC_HANDLER, ref interfaceId, ref ptrInstance);
            if (result != 0)
            {
                Marshal.ThrowExceptionForHR(result);
            }

            return Marshal.GetObjectForIUnknown(ptrInstance);
        }

        /// <summary>
        /// Create COM instance
        /// </summary>
        /// <typeparam name="TClass">Class type</typeparam>
        /// <typeparam name="TInterface">Interface type</typeparam>
        /// <param name="isServer">Is In process server.</param>
        /// <returns>Dynamically created object represented by interface specified by <typeparamref name="TInterface"/></returns>
        public static TInterface CreateComInstance<TClass, TInterface>(bool isServer)
        {
            var classIid = typeof(TClass).GUID;
            var interfaceIid = typeof(TInterface).GUID;

            return (TInterface)CreateComInstance(classIid, interfaceIid, isServer);
        }
    }
}
