/*
 * Builds a filtered list of component registrations from the classes-root registry hive and serves
 * it as instances of a WMI-style extension. The InstanceCount getter triggers RefreshComponents,
 * which rebuilds the list from two registry enumerations at most once every 15 minutes. The
 * rebuild keeps only entries whose title contains a fixed text and whose file yields a version.
 * GetValue then reads from the cached list by index, so callers must read InstanceCount before
 * asking for values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft;
using Microsoft.Win32;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;

namespace Dralevio.Longinus.Client.WmiExtension
{
    public sealed class k_CodecConfigurationWmiExtension : k_WmiExtensionBase
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Starts at DateTime.MinValue so the first InstanceCount read always passes the 15-minute
        /// check and fills the list.
        /// </summary>
        private DateTime _lastRefreshUtc = DateTime.MinValue;
        /// <summary>
        /// Shared between RefreshComponents, which rebuilds it in place, and GetValue, which
        /// indexes into it without refreshing.
        /// </summary>
        private readonly List<ComponentInfo> _components = [];

        public k_CodecConfigurationWmiExtension(ILogger logger)
        {
            Requires.NotNull(logger, ResourceCache.GetString(-1711584744));

            _logger = logger;
        }

        public override int InstanceCount
        {
            get
            {
                // The refresh is throttled, so most reads return the count cached by an earlier
                // rebuild.
                RefreshComponents();
                return _components.Count;
            }
        }

        protected override object GetValue(int instanceNr, string propName)
        {
            // Only the upper bound is checked, against the list as last built; GetValue never
            // refreshes, so indices come from a prior InstanceCount read.
            Requires.Range(instanceNr < _components.Count, ResourceCache.GetString(-1711584755));

            // Lowercasing makes the property match case-insensitive, provided the resource strings
            // compared against are lowercase.
            var ak_PropName = propName.ToLower();

            if (ak_PropName == ResourceCache.GetString(-1711584710))
                return _components[instanceNr].GetTitle();

            if (ak_PropName == ResourceCache.GetString(-1711584719))
                return _components[instanceNr].GetFilePath();

            if (ak_PropName == ResourceCache.GetString(-1711584736))
                return _components[instanceNr].GetVersion();

            if (ak_PropName == ResourceCache.GetString(-1711584558))
                return _components[instanceNr].GetProgId();

            if (ak_PropName == ResourceCache.GetString(-1711584570))
                return _components[instanceNr].GetCreatedUtc();

            // An unrecognised property is logged with the current query and then raised as an
            // exception naming the property.
            _logger.Debug(ResourceCache.GetString(-1711584520), propName, Query);
            throw new Exception(ResourceCache.GetString(-1711584579) + propName);
        }

        private static string GetInprocServerPath(string ak_InnerName)
        {
            // Formatting is idempotent, so callers may pass either the raw subkey name or an
            // already formatted one.
            ak_InnerName = FormatClassId(ak_InnerName);

            // The registry path is the formatted name wrapped in a fixed prefix and suffix, looked
            // up under the classes-root hive.
            using (var lk_Key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ResourceCache.GetString(-1711584420) + ak_InnerName + ResourceCache.GetString(-1711584431)))
            {
                if (lk_Key == null)
                    return string.Empty;

                // A missing key or a default value that is not a string both give an empty path,
                // which later makes the file lookup fail and the entry be dropped.
                if (lk_Key.GetValue(string.Empty) is not string value)
                    return string.Empty;

                return value;
            }
        }

        private static string FormatClassId(string ak_InnerName)
        {
            // The prefix test ignores case; a name lacking the prefix is wrapped with both the
            // opening and closing strings, and a name that already has it is returned unchanged.
            if (!ak_InnerName.StartsWithCI(ResourceCache.GetString(-1711584392)))
                ak_InnerName = ResourceCache.GetString(-1711584392) + ak_InnerName + ResourceCache.GetString(-1711584400);

            return ak_InnerName;
        }

        private void RefreshComponents()
        {
            // Example: if the last rebuild was 10 minutes ago, the method returns and the existing
            // list is kept; at 15 minutes or more it rebuilds.
            if (DateTime.UtcNow - _lastRefreshUtc < TimeSpan.FromMinutes(15))
                return;

            // The timestamp is taken before enumeration, so the 15-minute window counts from the
            // start of this rebuild whatever its outcome.
            _lastRefreshUtc = DateTime.UtcNow;

            _components.Clear();
            _components.AddRange(EnumerateRegisteredComponents());
            // The two sources are appended without de-duplication, so one registration found by
            // both can appear twice.
            _components.AddRange(EnumerateCategoryComponents());

            // The title filter runs before any file access, so version lookups are done only for
            // entries that match.
            _components.RemoveAll(lk_Component => !lk_Component.GetTitle().Contains(ResourceCache.GetString(-1711584963), StringComparison.InvariantCultureIgnoreCase));

            foreach (var lk_Codec in _components)
            {
                try
                {
                    // An empty path makes the FileInfo constructor throw; the catch below logs it
                    // and the entry keeps a null version.
                    var ak_FileInfo = new FileInfo(lk_Codec.GetFilePath());

                    if (ak_FileInfo.Exists)
                    {
                        var ak_Version = FileVersionInfo.GetVersionInfo(ak_FileInfo.FullName);

                        if (ak_Version.FileVersion != null)
                            lk_Codec.SetVersion(new Version(ak_Version.FileMajorPart, ak_Version.FileMinorPart, ak_Version.FileBuildPart, ak_Version.FilePrivatePart).ToString());

                        lk_Codec.SetCreatedUtc(ak_FileInfo.CreationTimeUtc);
                    }
                }
                catch (Exception ak_Exception)
                {
                    _logger.Debug(ak_Exception, ResourceCache.GetString(-1711584408), ak_Exception.Message, lk_Codec.GetFilePath());
                }
            }

            // Entries whose file was missing, unreadable or had no file version are removed, so
            // every remaining instance has a version.
            _components.RemoveAll(lk_Component => string.IsNullOrEmpty(lk_Component.GetVersion()));
        }

        private static IEnumerable<ComponentInfo> EnumerateCategoryComponents()
        {
            // Two category names are scanned; members of each category are subkey names that are
            // then looked up directly under the root key.
            var ak_Categories = new[] { ResourceCache.GetString(-1711584977), ResourceCache.GetString(-1711584830) };

            using var lk_Root = Registry.ClassesRoot.OpenSubKey(ResourceCache.GetString(-1711584871));

            if (lk_Root == null)
                yield break;

            foreach (var ak_Category in ak_Categories)
            {
                using var lk_CategoryKey = lk_Root.OpenSubKey(ResourceCache.GetString(-1711584837) + ak_Category);

                if (lk_CategoryKey == null)
                    continue;

                foreach (var ak_InnerName in lk_CategoryKey.GetSubKeyNames())
                {
                    using var lk_Key = lk_Root.OpenSubKey(ak_InnerName);

                    // The root entry's default value is the title; members without a string
                    // default value are skipped.
                    if (lk_Key?.GetValue(string.Empty) is not string ak_Title)
                        continue;

                    var lk_Codec = new ComponentInfo();
                    // The stored identifier is the formatted name, while the path lookup formats
                    // the raw name itself.
                    lk_Codec.SetProgId(FormatClassId(ak_InnerName));
                    lk_Codec.SetTitle(ak_Title);
                    lk_Codec.SetFilePath(GetInprocServerPath(ak_InnerName));

                    yield return lk_Codec;
                }
            }
        }

        private static IEnumerable<ComponentInfo> EnumerateRegisteredComponents()
        {
            // Each subkey of this root is one candidate; only those with a string value under the
            // named field are returned.
            using var lk_Root = Registry.ClassesRoot.OpenSubKey(ResourceCache.GetString(-1711584855));

            if (lk_Root == null)
                yield break;

            foreach (var ak_InnerName in lk_Root.GetSubKeyNames())
            {
                using var lk_Key = lk_Root.OpenSubKey(ak_InnerName);

                if (lk_Key?.GetValue(ResourceCache.GetString(-1711584659)) is not string ak_FriendlyName)
                    continue;

                var lk_Codec = new ComponentInfo();
                lk_Codec.SetProgId(FormatClassId(ak_InnerName));
                lk_Codec.SetTitle(ak_FriendlyName);
                lk_Codec.SetFilePath(GetInprocServerPath(ak_InnerName));

                yield return lk_Codec;
            }
        }

        /// <summary>
        /// Mutable record for one registration; the creation time stays at its default value unless
        /// a file was found during refresh.
        /// </summary>
        private sealed class ComponentInfo
        {
            private string ms_InnerName;
            private DateTime mr_CreatedUtc;
            private string ms_FriendlyName;
            private string ms_ExecutablePath;
            private string ms_Version;

            public ComponentInfo()
            {
            }

            public string GetProgId()
            {
                return ms_InnerName;
            }

            public void SetProgId(string ak_InnerName)
            {
                ms_InnerName = ak_InnerName;
            }

            public DateTime GetCreatedUtc()
            {
                return mr_CreatedUtc;
            }

            public void SetCreatedUtc(DateTime ar_CreatedUtc)
            {
                mr_CreatedUtc = ar_CreatedUtc;
            }

            public string GetTitle()
            {
                return ms_FriendlyName;
            }

            public void SetTitle(string ak_FriendlyName)
            {
                ms_FriendlyName = ak_FriendlyName;
            }

            public string GetFilePath()
            {
                return ms_ExecutablePath;
            }

            public void SetFilePath(string ak_ExecutablePath)
            {
                ms_ExecutablePath = ak_ExecutablePath;
            }

            public string GetVersion()
            {
                return ms_Version;
            }

            public void SetVersion(string ak_Version)
            {
                ms_Version = ak_Version;
            }
        }
    }
}
