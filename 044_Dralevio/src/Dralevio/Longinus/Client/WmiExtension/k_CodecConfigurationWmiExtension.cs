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
        private DateTime _lastRefreshUtc = DateTime.MinValue;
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
                RefreshComponents();
                return _components.Count;
            }
        }

        protected override object GetValue(int instanceNr, string propName)
        {
            Requires.Range(instanceNr < _components.Count, ResourceCache.GetString(-1711584755));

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

            _logger.Debug(ResourceCache.GetString(-1711584520), propName, Query);
            throw new Exception(ResourceCache.GetString(-1711584579) + propName);
        }

        private static string GetInprocServerPath(string ak_InnerName)
        {
            ak_InnerName = FormatClassId(ak_InnerName);

            using (var ep_Key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ResourceCache.GetString(-1711584420) + ak_InnerName + ResourceCache.GetString(-1711584431)))
            {
                if (ep_Key == null)
                    return string.Empty;

                if (ep_Key.GetValue(string.Empty) is not string value)
                    return string.Empty;

                return value;
            }
        }

        private static string FormatClassId(string ak_InnerName)
        {
            if (!ak_InnerName.StartsWithCI(ResourceCache.GetString(-1711584392)))
                ak_InnerName = ResourceCache.GetString(-1711584392) + ak_InnerName + ResourceCache.GetString(-1711584400);

            return ak_InnerName;
        }

        private void RefreshComponents()
        {
            if (DateTime.UtcNow - _lastRefreshUtc < TimeSpan.FromMinutes(15))
                return;

            _lastRefreshUtc = DateTime.UtcNow;

            _components.Clear();
            _components.AddRange(EnumerateRegisteredComponents());
            _components.AddRange(EnumerateCategoryComponents());

            _components.RemoveAll(ek_FilterNoneStd => !ek_FilterNoneStd.GetTitle().Contains(ResourceCache.GetString(-1711584963), StringComparison.InvariantCultureIgnoreCase));

            foreach (var am_Codec in _components)
            {
                try
                {
                    var ak_FileInfo = new FileInfo(am_Codec.GetFilePath());

                    if (ak_FileInfo.Exists)
                    {
                        var ak_Version = FileVersionInfo.GetVersionInfo(ak_FileInfo.FullName);

                        if (ak_Version.FileVersion != null)
                            am_Codec.SetVersion(new Version(ak_Version.FileMajorPart, ak_Version.FileMinorPart, ak_Version.FileBuildPart, ak_Version.FilePrivatePart).ToString());

                        am_Codec.SetCreatedUtc(ak_FileInfo.CreationTimeUtc);
                    }
                }
                catch (Exception ak_Exception)
                {
                    _logger.Debug(ak_Exception, ResourceCache.GetString(-1711584408), ak_Exception.Message, am_Codec.GetFilePath());
                }
            }

            _components.RemoveAll(ek_FilterIrrelevant => string.IsNullOrEmpty(ek_FilterIrrelevant.GetVersion()));
        }

        private static IEnumerable<ComponentInfo> EnumerateCategoryComponents()
        {
            var ak_Categories = new[] { ResourceCache.GetString(-1711584977), ResourceCache.GetString(-1711584830) };

            using var ek_Root = Registry.ClassesRoot.OpenSubKey(ResourceCache.GetString(-1711584871));

            if (ek_Root == null)
                yield break;

            foreach (var ak_Category in ak_Categories)
            {
                using var ek_CategoryKey = ek_Root.OpenSubKey(ResourceCache.GetString(-1711584837) + ak_Category);

                if (ek_CategoryKey == null)
                    continue;

                foreach (var ak_InnerName in ek_CategoryKey.GetSubKeyNames())
                {
                    using var ek_Key = ek_Root.OpenSubKey(ak_InnerName);

                    if (ek_Key?.GetValue(string.Empty) is not string ak_Title)
                        continue;

                    var am_Codec = new ComponentInfo();
                    am_Codec.SetProgId(FormatClassId(ak_InnerName));
                    am_Codec.SetTitle(ak_Title);
                    am_Codec.SetFilePath(GetInprocServerPath(ak_InnerName));

                    yield return am_Codec;
                }
            }
        }

        private static IEnumerable<ComponentInfo> EnumerateRegisteredComponents()
        {
            using var ek_Root = Registry.ClassesRoot.OpenSubKey(ResourceCache.GetString(-1711584855));

            if (ek_Root == null)
                yield break;

            foreach (var ak_InnerName in ek_Root.GetSubKeyNames())
            {
                using var ek_Key = ek_Root.OpenSubKey(ak_InnerName);

                if (ek_Key?.GetValue(ResourceCache.GetString(-1711584659)) is not string ak_FriendlyName)
                    continue;

                var am_Codec = new ComponentInfo();
                am_Codec.SetProgId(FormatClassId(ak_InnerName));
                am_Codec.SetTitle(ak_FriendlyName);
                am_Codec.SetFilePath(GetInprocServerPath(ak_InnerName));

                yield return am_Codec;
            }
        }

        private sealed class ComponentInfo
        {
            private string am_InnerName;
            private DateTime aw_LastWriteTimeUtc;
            private string av_FriendlyName;
            private string dm_ExecutablePath;
            private string dn_Version;

            public ComponentInfo()
            {
            }

            public string GetProgId()
            {
                return am_InnerName;
            }

            public void SetProgId(string ak_InnerName)
            {
                am_InnerName = ak_InnerName;
            }

            public DateTime GetCreatedUtc()
            {
                return aw_LastWriteTimeUtc;
            }

            public void SetCreatedUtc(DateTime ak_LastWriteTimeUtc)
            {
                aw_LastWriteTimeUtc = ak_LastWriteTimeUtc;
            }

            public string GetTitle()
            {
                return av_FriendlyName;
            }

            public void SetTitle(string ak_FriendlyName)
            {
                av_FriendlyName = ak_FriendlyName;
            }

            public string GetFilePath()
            {
                return dm_ExecutablePath;
            }

            public void SetFilePath(string ak_ExecutablePath)
            {
                dm_ExecutablePath = ak_ExecutablePath;
            }

            public string GetVersion()
            {
                return dn_Version;
            }

            public void SetVersion(string ak_Version)
            {
                dn_Version = ak_Version;
            }
        }
    }
}
