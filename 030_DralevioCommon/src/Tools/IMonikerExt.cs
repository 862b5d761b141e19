/*
 * Extension methods over COM monikers. LoadAllByCategory lists the device monikers of a category
 * through the system device enumerator. The bind helpers connect a moniker to an object or to its
 * IPropertyBag storage, using the CLR type's GUID as the requested interface ID. MonikerProperties
 * wraps that property bag and turns failed reads and writes into standard .NET exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Dralevio.Common.Win32Api;
using static Dralevio.Common.Win32Api.Ole32Lib;

namespace Dralevio.Common.Tools
{
    public static class IMonikerExt
    {
        /// <summary>
        /// An iterator: the device enumerator is created only when the caller starts enumerating,
        /// and a failing HRESULT throws at that point, not at the call.
        /// </summary>
        public static IEnumerable<IMoniker> LoadAllByCategory(Guid categoryId)
        {
            var devEnumCategory = new SystemDeviceEnum() as ICreateDevEnum;
            var hr = devEnumCategory.CreateClassEnumerator(ref categoryId, out var enumMonikerCat, 0);

            // S_FALSE means class doesn't exist and is not an error.
            // Just return empty enumaration
            if (hr == 1)
            {
                yield break;
            }

            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            var fetched = IntPtr.Zero;
            var moniker = new IMoniker[1];
            // Next fetches one moniker at a time into the same one-element array and returns S_OK
            // (0) while one was fetched; S_FALSE or an error ends the loop without throwing.
            // fetched is IntPtr.Zero because the count is not needed.
            while (enumMonikerCat.Next(1, moniker, fetched) == 0)
            {
                yield return moniker[0];
            }
        }

        /// <summary>
        /// Binds a fresh property bag on each call; a missing name throws KeyNotFoundException from
        /// the indexer.
        /// </summary>
        public static string GetFriendlyName(this IMoniker moniker)
        {
            var properties = moniker.GetProperties();
            return (string)properties["FriendlyName"];
        }
        /// <summary>
        /// typeof(T).GUID serves as the interface ID, so T must be a COM interface type carrying
        /// its GUID; the cast throws if the bound object does not implement T.
        /// </summary>
        public static T BindToStorage<T>(this IMoniker moniker)
        {
            var id = typeof(T).GUID;
            moniker.BindToStorage(null, null, ref id, out var comObj);
            return (T)comObj;
        }

        public static T BindToObject<T>(this IMoniker moniker)
        {
            var id = typeof(T).GUID;
            moniker.BindToObject(null, null, ref id, out var comObj);
            return (T)comObj;
        }

        /// <summary>
        /// Asks for IUnknown, so any bindable object comes back without choosing a specific
        /// interface.
        /// </summary>
        public static object BindToObject(this IMoniker moniker)
        {
            object result;
            var id = IID_IUnknown;
            moniker.BindToObject(null, null, ref id, out result);
            return result;
        }

        public static MonikerProperties GetProperties(this IMoniker moniker)
        {
            return new MonikerProperties(moniker);
        }

        public class MonikerProperties
        {
            private readonly IPropertyBag comObj;

            /// <summary>
            /// The property bag is bound once here and reused by every later read and write.
            /// </summary>
            public MonikerProperties(IMoniker moniker)
            {
                comObj = moniker.BindToStorage<IPropertyBag>();
            }

            /// <summary>
            /// Any non-zero HRESULT or thrown exception gives false, and value may stay null.
            /// </summary>
            public bool TryGetValue(string key, out object value)
            {
                value = null;
                try
                {
                    var result = comObj.Read(key, ref value, IntPtr.Zero);
                    return result == 0;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Any failure, including a COM error unrelated to a missing key, comes out of the
            /// getter as KeyNotFoundException and out of the setter as InvalidOperationException.
            /// </summary>
            public object this[string key]
            {
                get
                {
                    try
                    {
                        object result = null;
                        var hr = comObj.Read(key, ref result, IntPtr.Zero);
                        if (hr != 0)
                        {
                            Marshal.ThrowExceptionForHR(hr);
                        }
                        return result;
                    }
                    catch
                    {
                        //converting exception
                        throw new KeyNotFoundException($"Key '{key}' not found");
                    }
                }
                set
                {
                    try
                    {
                        var result = comObj.Write(key, ref value);
                        if (result != 0)
                        {
                            Marshal.ThrowExceptionForHR(result);
                        }
                    }
                    catch
                    {
                        //converting exception
                        throw new InvalidOperationException($"Value for key '{key}' could not be set");
                    }
                }
            }
        }
    }
}
