namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;
    using Newtonsoft.Json;
    using GarmeVan.Common;
    using System;

    [RPC("garmeVan.io.keyboard")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(VirtualKey))]
    public interface IKeyboard
    {
        [RPC]
        BlockKeyFilter[] Filters { get; }

        [RPC]
        IShortcut[] Shortcuts { get; }

        [RPC]
        void AddFilter(BlockKeyFilter filter);

        [RPC]
        void RemoveFilter(BlockKeyFilter filter);

        [RPC]
        void ClearFilters();

        [RPC]
        IShortcut GetShortcut(string name);

        [RPC]
        IShortcut AddShortcut(string name, BaseKeyFilter filter);

        /// <summary>
        /// Creates a shortcut that is fired if all given keys are pressed and no other key
        /// </summary>
        /// <param name="name">The name of the shortcut</param>
        /// <param name="keys">The required keys</param>
        /// <param name="deviceIdentifiers">Only track shortcuts from keyboard devices with matching device identifiers</param>
        /// <returns>The created shortcut</returns>
        [RPC]
        IShortcut AddAdvancedShortcut(string name, VirtualKeyFilter[] keys, string[] deviceIdentifiers = null);

        /// <summary>
        /// Removes a shortcut
        /// </summary>
        /// <param name="shortcut">The shortcut to remove</param>
        [RPC]
        void RemoveShortcut(IShortcut shortcut);
    }

    public struct KeyCombo
    {
        [JsonProperty]
        public int[] KeyCodes;
    }

    [Flags]
    public enum ModifierUsageType
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        Both = Left | Right,
    }
}
