using System;
using System.Collections.Generic;
using Microsoft;
using Microsoft.Win32;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;

namespace Dralevio.Longinus.Client.WmiExtension
{
    public class k_InstalledSoftwareWmiExtension : k_WmiExtensionBase
    {
        private readonly ILogger _logger;
        private List<List<object>> _items = [];

        public k_InstalledSoftwareWmiExtension(ILogger logger)
        {
            Requires.NotNull(logger, ResourceCache.GetString(-1711584744));

            _logger = logger;
        }

        public override int InstanceCount
        {
            get
            {
                if (_items.Count == 0)
                    cg_InitializeRepository();

                return _items.Count;
            }
        }

        protected override void Clear()
        {
            _items.Clear();
            base.Clear();
        }

        private void cg_InitializeRepository()
        {
            _items.Clear();
            _items.AddRange(ReadUninstallEntries(ResourceCache.GetString(-1711584278), RegistryView.Registry32));
            _items.AddRange(ReadUninstallEntries(ResourceCache.GetString(-1711584278), RegistryView.Registry64));
        }
        
        private IEnumerable<List<object>> ReadUninstallEntries(string ak_RegPath, RegistryView ak_View)
        {
            Dictionary<Tuple<string, string>, List<object>> softwares = [];

            try
            {
                using var ek_Root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, ak_View);
                using var ap_SubKey = ek_Root.OpenSubKey(ak_RegPath);

                foreach (var ak_KeyName in ap_SubKey.GetSubKeyNames())
                {
                    List<object> avw_Item = new(PropertyNames.Count);

                    using var ep_SubSubKey = ap_SubKey.OpenSubKey(ak_KeyName);
                    var jy_ProductName = ToStringOrNull(ep_SubSubKey.GetValue(ResourceCache.GetString(-1711584336)));
                    var jx_Version = ToStringOrNull(ep_SubSubKey.GetValue(ResourceCache.GetString(-1711586210)));

                    if (string.IsNullOrEmpty(jy_ProductName) || string.IsNullOrEmpty(jx_Version))
                        continue;

                    var ak_Tuple = Tuple.Create(jy_ProductName, jx_Version);
                    var valueCount = 0;

                    foreach (var ak_PropertyName in PropertyNames)
                    {
                        var ak_Value = ak_PropertyName == ResourceCache.GetString(-1711584336) ? jy_ProductName : ep_SubSubKey.GetValue(ak_PropertyName);

                        if (ak_PropertyName == ResourceCache.GetString(-1711586229))
                            ak_Value = (ak_View == RegistryView.Registry64 ? e_ProcessorArchitecture.AMD64 : e_ProcessorArchitecture.X86).ToString();

                        if (ak_Value != null)
                            valueCount++;

                        avw_Item.Add(ak_Value);
                    }

                    if (valueCount == 0)
                        continue;

                    softwares[ak_Tuple] = softwares.TryGetValue(ak_Tuple, out var existing) ? MergeSameSoftware(existing, avw_Item) : avw_Item;
                }
            }
            catch (Exception ak_Exception)
            {
                _logger.Info(ak_Exception, ResourceCache.GetString(-1711586186), ak_View == RegistryView.Registry32 ? 32 : 64);
            }

            return softwares.Values;
        }

        private static List<object> MergeSameSoftware(List<object> acm_NewItem, List<object> am_ExistingItem)
        {
            for (var kn_Index = 0; kn_Index < acm_NewItem.Count && kn_Index < am_ExistingItem.Count; kn_Index++)
            {
                if (acm_NewItem[kn_Index] == null && am_ExistingItem[kn_Index] != null)
                    acm_NewItem[kn_Index] = am_ExistingItem[kn_Index];
            }
            return acm_NewItem;
        }

        private static string ToStringOrNull(object x)
        {
            return x?.ToString();
        }

        protected override object GetValue(int instanceNr, string propName)
        {
            if (_items.Count == 0)
                cg_InitializeRepository();
            
            var index = PropertyNames.IndexOf(propName);
            if (index == -1)
            {
                _logger.Debug(ResourceCache.GetString(-1711584520), propName, Query);
                throw new Exception(ResourceCache.GetString(-1711584579) + propName);
            }

            var result = _items[instanceNr][index];
            return result ?? string.Empty;
        }
    }
}
