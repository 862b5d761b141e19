/*
 * Translates between the identifiers of installed Windows app packages (name, family name, full
 * name and app user model ID) and declares the COM types used to launch an app by its app user
 * model ID. The kernel32 wrappers call each API twice. The first call uses empty buffers to learn
 * the required sizes, and the second call fills buffers of those sizes. The PackageManager-based
 * lookups list the packages installed for the current user and take the first match. The
 * two-argument GetFullPackageName tries a family-name lookup and then a name lookup. No state is
 * shared between calls, and methods that accept a PackageManager create a temporary one when given
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Management.Deployment;

namespace GarmeVan.Uwp
{
    public static class NativeUWPMethods
    {
        /// <summary>
        /// The handle returned through packageInfo must be released with ClosePackageInfo.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int OpenPackageInfoByFullName([MarshalAs(UnmanagedType.LPWStr)] string fullName, uint reserved, out IntPtr packageInfo);

        /// <summary>
        /// packageFamilyNameLength is in/out: it passes the buffer capacity in characters and
        /// receives the length the name needs, including its terminating null.
        /// </summary>
        [DllImport("kernel32", CharSet=CharSet.Auto)]
        public static extern int PackageFamilyNameFromFullName([MarshalAs(UnmanagedType.LPWStr)] string fullName, ref uint packageFamilyNameLength, [Out] StringBuilder packageFamilyName);

        /// <summary>
        /// count and bufferLength are in/out: a call with null arrays only reports the number of
        /// packages and the total characters needed for all full names with their terminators.
        /// </summary>
        [DllImport("kernel32", CharSet=CharSet.Auto)]
        public static extern int GetPackagesByPackageFamily([MarshalAs(UnmanagedType.LPWStr)] string packageFamilyName, ref uint count,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr)] StringBuilder[] packageFullNames,
            ref uint bufferLength, char[] buffer);

        [DllImport("kernel32")]
        public static extern int GetPackageApplicationIds(IntPtr pir, ref int bufferLength, byte[] buffer, out int count);

        [DllImport("kernel32")]
        public static extern int ClosePackageInfo(IntPtr pir);

        public static string GetPackageFamilyName(string packageFullName)
        {
            uint length = 0;

            // This is a size query: with length 0 and no buffer, only the required length comes
            // back, and the return code is not checked.
            PackageFamilyNameFromFullName(packageFullName, ref length, null);

            // If the API reported no size, the method returns an empty string rather than
            // throwing.
            if (length == 0)
            {
                return string.Empty;
            }

            // The capacity equals the reported length, which already counts the terminating null.
            StringBuilder name = new StringBuilder((int)length);

            // The return code of this filling call is not checked either, so the result is
            // whatever text the API wrote.
            PackageFamilyNameFromFullName(packageFullName, ref length, name);

            return name.ToString();
        }

        public static string[] GetPackageNamesFromFamilyName(string packageFamilyName)
        {
            int i;
            uint count = 0;
            uint bufferLength = 0;
            StringBuilder[] names;
            char[] buffer;

            // This is a size query: count and bufferLength are filled, and no names are written.
            GetPackagesByPackageFamily(packageFamilyName, ref count, null, ref bufferLength, null);

            // Each slot gets a non-null StringBuilder so the marshaller has a destination for
            // every package entry.
            names = new StringBuilder[count];
            for (i = 0; i < count; i++)
            {
                names[i] = new StringBuilder(255);
            }

            // buffer receives all full names back to back, each ending in a null character.
            buffer = new char[bufferLength];

            GetPackagesByPackageFamily(packageFamilyName, ref count, names, ref bufferLength, buffer);

            // The result is parsed from the flat buffer rather than from names; a buffer holding
            // "A\0B\0" yields ["A", "B"].
            return CharArrayToStringArray(buffer);


        }

        /// <summary>
        /// Gets the family name of a package of the current user from its name or family name; an unknown id is returned as it is.
        /// </summary>
        public static string ResolvePackageFamilyName(string packageNameOrFamilyName)
        {
            // An empty user SID queries the current user, and ToArray lets the list be searched
            // twice without asking PackageManager again.
            var packages = new PackageManager().FindPackagesForUser(string.Empty).ToArray();
            // A family-name match wins over a name match. For a package named "Foo.App" with
            // family "Foo.App_abc", both "Foo.App" and "Foo.App_abc" give "Foo.App_abc", and any
            // other id is returned unchanged.
            return (packages.FirstOrDefault(x => x.Id.FamilyName == packageNameOrFamilyName)
                    ?? packages.FirstOrDefault(x => x.Id.Name == packageNameOrFamilyName))?.Id.FamilyName
                ?? packageNameOrFamilyName;
        }

        /// <summary>
        /// Walks every app list entry of every package for the current user. An entry matches when
        /// its ID, cut at the last '!' and then at the last '_', equals packageFullName; the ID is
        /// then returned cut only at '!'.
        /// </summary>
        private static string FindAumidFromFullName(string packageFullName)
        {
            string previousAumid = "";

            var pm = new PackageManager();
            var packages = pm.FindPackagesForUser(string.Empty);
            foreach (var package in packages)
            {
                var entries = package.GetAppListEntries();
                foreach (var entry in entries)
                {
                    var aumid = entry.AppUserModelId;
                    previousAumid = aumid;
                    if (GetFullNameFromAumid(previousAumid) == packageFullName)
                        return GetSmallFromAumid(previousAumid);
                }
            }
            // Null is returned when no entry of any package matches.
            return null;
        }

        private static string GetSmallFromAumid(string AUMID)
        {
            //Exmpl AUMID = "PackageFullName!AppID" split on the ! sign
            var splitIndex = AUMID.LastIndexOf("!");
            // Because the index must be greater than 0, a string with no '!' or with '!' only at
            // position 0 is returned unchanged; "X_y!App" becomes "X_y".
            if (splitIndex > 0)
                AUMID = AUMID.Substring(0, splitIndex);
            return AUMID;
        }


        /// <summary>
        /// Cuts twice, each time at the last separator: "Name_pub!App" becomes "Name_pub" after the
        /// '!' cut and "Name" after the '_' cut.
        /// </summary>
        private static string GetFullNameFromAumid(string AUMID)
        {
            //Exmpl AUMID = "PackageFullName!AppID" split on the ! sign
            var splitIndex = AUMID.LastIndexOf("!");
            if (splitIndex > 0)
                AUMID = AUMID.Substring(0, splitIndex);

            //Exmpl AUMID can still be of form PackageFullName__PublisherId or PackageFullName_Version_PublisherId where version is 8 digits
            splitIndex = AUMID.LastIndexOf("_");
            // As with '!', a string with no '_' or with '_' only at position 0 keeps its current
            // value.
            if (splitIndex > 0)
                AUMID = AUMID.Substring(0, splitIndex);
            return AUMID;
        }


        /// <summary>
        /// Splits a run of null-terminated strings. It stops at an empty string, which is a null
        /// where a string should begin, or at a last string with no terminator, which is dropped.
        /// An empty array gives an empty result.
        /// </summary>
        private static string[] CharArrayToStringArray(char[] charBuffer)
        {
            var stringList = new List<string>();
            int start = 0;
            while (start < charBuffer.Length)
            {
                int scan = start;
                // an empty entry ends the list
                if (charBuffer[scan++] == 0)
                    break;
                while (scan < charBuffer.Length && charBuffer[scan] != 0)
                    scan++;
                // Reaching the end without finding a null means the tail is unterminated, so it is
                // discarded.
                if (scan >= charBuffer.Length)
                    break;
                // Example: for ['A','B','\0','C','\0'], scan stops at index 2 and "AB" is added;
                // start becomes 3, and the next pass adds "C" and sets start to 5, which ends the
                // loop.
                stringList.Add(new string(charBuffer, start, scan - start));
                start = scan + 1;
            }
            return stringList.ToArray();
        }


        /// <summary>
        /// Gets full package name from one of alternative identifier types.
        /// </summary>
        /// <param name="id">Value of the identifier to search for.</param>
        /// <param name="packageManager">Package manager instance to use. Null - create a temporary instance</param>
        /// <returns>
        /// Package's full name
        /// </returns>
        /// <exception cref="System.ArgumentNullException">id</exception>
        /// <exception cref="System.InvalidOperationException">Package with specified parameters does not exist.</exception>
        public static string GetFullPackageName(string id, PackageManager packageManager = null)
        {
            string packageFullName;

            // A single instance is created here and shared by both lookups below.
            packageManager = packageManager ?? new PackageManager();

            // Any exception from the family-name lookup triggers the name lookup, and only the
            // second lookup's exception reaches the caller. A null or empty id therefore still
            // ends in ArgumentNullException, raised by the second call.
            try
            {
                packageFullName = GetFullPackageName(id, UWPPackageIdentifierType.FamilyName, packageManager);
            }
            catch
            {
                try
                {
                    packageFullName = GetFullPackageName(id, UWPPackageIdentifierType.Name, packageManager);
                }
                catch
                {
                    throw;
                }
            }

            return packageFullName;
        }

        /// <summary>
        /// Gets full package name from a specified identifier type.
        /// </summary>
        /// <param name="id">Value of the identifier to search for.</param>
        /// <param name="identifierType">Identifier type to use for the search.</param>
        /// <param name="packageManager">Package manager instance to use. Null - create a temporary instance</param>
        /// <returns>
        /// Package's full name
        /// </returns>
        /// <exception cref="System.ArgumentNullException">id</exception>
        /// <exception cref="System.NotSupportedException">AppUserModelID alone is not specific enough to uniquely identify a package.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        /// <exception cref="System.InvalidOperationException">Package with specified parameters does not exist.</exception>
        public static string GetFullPackageName(string id, UWPPackageIdentifierType identifierType, PackageManager packageManager = null)
        {
            // An empty string raises ArgumentNullException as well, not ArgumentException.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (identifierType == UWPPackageIdentifierType.AppUserId)
            {
                throw new NotSupportedException("AppUserModelID alone is not specific enough to uniquely identify a package.");
            }

            // A full name is returned as given, without checking that such a package is installed.
            if (identifierType == UWPPackageIdentifierType.FullPackageName)
            {
                return id;
            }

            packageManager = packageManager ?? new PackageManager();

            // The identity supplies the current user's SID string for the query and is disposed
            // once the switch returns or throws.
            using (var identity = WindowsIdentity.GetCurrent())
            {
                switch (identifierType)
                {
                    case UWPPackageIdentifierType.Name:

                        // Only main packages are searched, and when several match the name, the
                        // first one returned by PackageManager is used.
                        var nameResult = packageManager
                            .FindPackagesForUserWithPackageTypes(identity.User.Value, PackageTypes.Main)
                            .FirstOrDefault(x => x.Id.Name == id)?.Id.FullName;

                        if (string.IsNullOrEmpty(nameResult))
                        {
                            throw new InvalidOperationException($"Package by name {id} does not exist");
                        }

                        return nameResult;

                    case UWPPackageIdentifierType.FamilyName:

                        var familyNameResult = packageManager
                            .FindPackagesForUserWithPackageTypes(identity.User.Value, PackageTypes.Main)
                            .FirstOrDefault(x => x.Id.FamilyName == id)?.Id.FullName;

                        if (string.IsNullOrEmpty(familyNameResult))
                        {
                            throw new InvalidOperationException($"Package by family name {id} does not exist");
                        }

                        return familyNameResult;

                    default:
                        // Reached for enum values outside those handled above, such as a value
                        // cast from an integer.
                        throw new ArgumentOutOfRangeException(nameof(identifierType), identifierType, null);
                }
            }
        }


        /// <summary>
        /// Gets any of Application Model ID from one of alternative identifier types.
        /// </summary>
        /// <param name="id">Value of the identifier to search for.</param>
        /// <param name="identifierType">Identifier type to use for the search.</param>
        /// <param name="packageManager">Package manager instance to use. Null - create a temporary instance</param>
        /// <returns>
        /// Any of application's Application User Model IDs.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">id</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">identifierType - null</exception>
        /// <exception cref="System.InvalidOperationException">Package with specified parameters does not exist. -or- Package does not have any entry points.</exception>
        public static string GetAppUserModelId(string id, UWPPackageIdentifierType identifierType, PackageManager packageManager = null)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // An app user model ID is already the answer, so it is echoed without any lookup.
            if (identifierType == UWPPackageIdentifierType.AppUserId)
            {
                return id;
            }

            packageManager = packageManager ?? new PackageManager();

            using (var identity = WindowsIdentity.GetCurrent())
            {
                switch (identifierType)
                {
                    case UWPPackageIdentifierType.FullPackageName:

                        // FindPackageForUser yields null for an unknown full name. Through the
                        // null-conditional chain, a missing package and a package with no app list
                        // entries both leave the result null and reach the same exception.
                        var fullNameResult = packageManager.FindPackageForUser(identity.User.Value, id)
                            ?.GetAppListEntries().FirstOrDefault()?.AppUserModelId;

                        if (string.IsNullOrEmpty(fullNameResult))
                        {
                            throw new InvalidOperationException($"Package by full name {id} does not exist");
                        }

                        return fullNameResult;

                    case UWPPackageIdentifierType.Name:

                        // Only the first app list entry is used, so for a package with several
                        // apps the result is the ID of whichever entry comes first.
                        var nameResult = packageManager.FindPackagesForUserWithPackageTypes(identity.User.Value, PackageTypes.Main)
                            .FirstOrDefault(x => x.Id.Name == id)?.GetAppListEntries().FirstOrDefault()?.AppUserModelId;

                        if (string.IsNullOrEmpty(nameResult))
                        {
                            throw new InvalidOperationException($"Package by name {id} does not exist");
                        }

                        return nameResult;

                    case UWPPackageIdentifierType.FamilyName:

                        var familyNameResult = packageManager.FindPackagesForUserWithPackageTypes(identity.User.Value, PackageTypes.Main)
                            .FirstOrDefault(x => x.Id.FamilyName == id)?.GetAppListEntries().FirstOrDefault()?.AppUserModelId;

                        if (string.IsNullOrEmpty(familyNameResult))
                        {
                            throw new InvalidOperationException($"Package by family name {id} does not exist");
                        }

                        return familyNameResult;

                    default:
                        // Reached for enum values outside those handled above.
                        throw new ArgumentOutOfRangeException(nameof(identifierType));
                }
            }

        }

        /// <summary>
        /// The interface is IUnknown-based, so the order of these methods must match the native
        /// vtable; reordering or inserting methods would call the wrong native slots.
        /// </summary>
        [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IApplicationActivationManager
        {
            IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out UInt32 processId);
            IntPtr ActivateForFile([In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId);
            IntPtr ActivateForProtocol([In] string appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
        }

        /// <summary>
        /// Each option is a single bit, so options can be combined with bitwise OR, for example
        /// NoErrorUI | NoSplashScreen.
        /// </summary>
        public enum ActivateOptions
        {
            None = 0x00000000,
            DesignMode = 0x00000001,
            NoErrorUI = 0x00000002,
            NoSplashScreen = 0x00000004,
        }

        /// <summary>
        /// Because the class is ComImport, creating it with new instantiates the COM object with
        /// this class ID, and the extern InternalCall methods are bound by the runtime to the
        /// interface.
        /// </summary>
        [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]//Application Activation Manager
        public class ApplicationActivationManager : IApplicationActivationManager
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            public extern IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out UInt32 processId);
            [MethodImpl(MethodImplOptions.InternalCall)]
            public extern IntPtr ActivateForFile([In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId);
            [MethodImpl(MethodImplOptions.InternalCall)]
            public extern IntPtr ActivateForProtocol([In] string appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
        }

        /// <summary>
        /// In GetFullPackageName, AppUserId is rejected and FullPackageName is echoed; in
        /// GetAppUserModelId, AppUserId is echoed and the other three values drive lookups.
        /// </summary>
        public enum UWPPackageIdentifierType
        {
            FullPackageName,
            Name,
            AppUserId,
            FamilyName
        }
    }
}
