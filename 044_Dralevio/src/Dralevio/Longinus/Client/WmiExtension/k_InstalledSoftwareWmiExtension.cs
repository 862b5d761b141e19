/*
 * Collects installed-software entries from a fixed uninstall registry path in both the 32-bit and
 * 64-bit views of the local-machine hive. Each entry becomes a list of values ordered like
 * PropertyNames, so GetValue can index by the position of a property name. Entries are merged by
 * product name and version within one view, and the results of both views are concatenated. The
 * cache is filled lazily on first use and refilled after Clear empties it.
 */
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
        /// <summary>
        /// Each inner list is one instance, with slots in the same order as PropertyNames.
        /// </summary>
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
                // An empty cache triggers a reload, so a machine with no readable entries is
                // rescanned on every read.
                if (_items.Count == 0)
                    InitializeRepository();

                return _items.Count;
            }
        }

        protected override void Clear()
        {
            // Emptying the cache makes the next InstanceCount or GetValue call reread the
            // registry.
            _items.Clear();
            base.Clear();
        }

        private void InitializeRepository()
        {
            _items.Clear();
            _items.AddRange(ReadUninstallEntries(ResourceCache.GetString(-1711584278), RegistryView.Registry32));
            // The same path is read in both views; a product present in both therefore yields two
            // instances that differ in the architecture slot.
            _items.AddRange(ReadUninstallEntries(ResourceCache.GetString(-1711584278), RegistryView.Registry64));
        }
        
        private IEnumerable<List<object>> ReadUninstallEntries(string ak_RegPath, RegistryView ak_View)
        {
            // Keyed by product name and version, so duplicate subkeys within one view collapse
            // into one entry.
            Dictionary<Tuple<string, string>, List<object>> softwares = [];

            try
            {
                using var lk_Root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, ak_View);
                using var lk_SubKey = lk_Root.OpenSubKey(ak_RegPath);

                // If the path is absent, OpenSubKey returns null and this call throws; the catch
                // logs it and whatever was gathered so far is returned.
                foreach (var ak_KeyName in lk_SubKey.GetSubKeyNames())
                {
                    List<object> lk_Item = new(PropertyNames.Count);

                    using var lk_SubSubKey = lk_SubKey.OpenSubKey(ak_KeyName);
                    var ls_ProductName = ToStringOrNull(lk_SubSubKey.GetValue(ResourceCache.GetString(-1711584336)));
                    var ls_Version = ToStringOrNull(lk_SubSubKey.GetValue(ResourceCache.GetString(-1711586210)));

                    // Subkeys without both a product name and a version are ignored.
                    if (string.IsNullOrEmpty(ls_ProductName) || string.IsNullOrEmpty(ls_Version))
                        continue;

                    var ak_Tuple = Tuple.Create(ls_ProductName, ls_Version);
                    var valueCount = 0;

                    foreach (var ak_PropertyName in PropertyNames)
                    {
                        var ak_Value = ak_PropertyName == ResourceCache.GetString(-1711584336) ? ls_ProductName : lk_SubSubKey.GetValue(ak_PropertyName);

                        // The architecture slot is set from the registry view being read rather
                        // than from the subkey.
                        if (ak_PropertyName == ResourceCache.GetString(-1711586229))
                            ak_Value = (ak_View == RegistryView.Registry64 ? e_ProcessorArchitecture.AMD64 : e_ProcessorArchitecture.X86).ToString();

                        if (ak_Value != null)
                            valueCount++;

                        lk_Item.Add(ak_Value);
                    }

                    // A subkey that yields no values at all for any property is skipped.
                    if (valueCount == 0)
                        continue;

                    // On a repeated key the stored entry is passed first and returned, so earlier
                    // values win and only its null slots are filled from the new subkey.
                    softwares[ak_Tuple] = softwares.TryGetValue(ak_Tuple, out var existing) ? MergeSameSoftware(existing, lk_Item) : lk_Item;
                }
            }
            catch (Exception ak_Exception)
            {
                _logger.Info(ak_Exception, ResourceCache.GetString(-1711586186), ak_View == RegistryView.Registry32 ? 32 : 64);
            }

            return softwares.Values;
        }

        /// <summary>
        /// Fills null slots of the first list from the second, index by index up to the shorter
        /// length, and returns the first list. Example: [a, null] and [x, y] give [a, y].
        /// </summary>
        private static List<object> MergeSameSoftware(List<object> ak_NewItem, List<object> ak_ExistingItem)
        {
            for (var li_Index = 0; li_Index < ak_NewItem.Count && li_Index < ak_ExistingItem.Count; li_Index++)
            {
                if (ak_NewItem[li_Index] == null && ak_ExistingItem[li_Index] != null)
                    ak_NewItem[li_Index] = ak_ExistingItem[li_Index];
            }
            return ak_NewItem;
        }

        private static string ToStringOrNull(object ak_Value)
        {
            return ak_Value?.ToString();
        }

        protected override object GetValue(int instanceNr, string propName)
        {
            if (_items.Count == 0)
                InitializeRepository();
            
            // The lookup matches the exact name held in PropertyNames; an unknown name is logged
            // and raised.
            var index = PropertyNames.IndexOf(propName);
            if (index == -1)
            {
                _logger.Debug(ResourceCache.GetString(-1711584520), propName, Query);
                throw new Exception(ResourceCache.GetString(-1711584579) + propName);
            }

            var result = _items[instanceNr][index];
            // Missing registry values are reported as an empty string rather than null.
            return result ?? string.Empty;
        }
    }
}
