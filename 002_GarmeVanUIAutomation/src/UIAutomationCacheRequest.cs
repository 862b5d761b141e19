/*
 * Wraps a native UI Automation cache request so it can be exposed over RPC. Each member forwards
 * to the underlying COM object. The library's own enums are converted to and from the interop
 * enums by integer casts. Returned COM objects, such as clones and tree filter conditions, are
 * wrapped back into this library's types through their From methods.
 */
using System;
using Interop.UIAutomationClient;
using JsonRPC;
using GarmeVan.UIAutomation.Conditions;
using UIAEnums = GarmeVan.UIAutomation.Enums;


namespace GarmeVan.UIAutomation
{
    [RPC("garmeVan.uiAutomation.uiAutomationCacheRequest")]
    public class UIAutomationCacheRequest : ComWrapper<IUIAutomationCacheRequest>
    {
        /// <summary>
        /// Obtains the wrapper through Get, supplying a factory that builds a new instance around
        /// the given native request.
        /// </summary>
        public static UIAutomationCacheRequest From(IUIAutomationCacheRequest cacheRequest)
        {
            return Get(cacheRequest, () => new UIAutomationCacheRequest(cacheRequest));
        }


        private UIAutomationCacheRequest(IUIAutomationCacheRequest cacheRequest)
            : base(cacheRequest)
        {
        }


        [RPC]
        public void AddProperty(UIAEnums.PropertyIds propertyId)
        {
            ComObject.AddProperty((Int32)propertyId);
        }


        [RPC]
        public void AddPattern(UIAEnums.PatternIds patternId)
        {
            ComObject.AddPattern((Int32)patternId);
        }


        [RPC]
        public UIAutomationCacheRequest Clone()
        {
            // The native clone is a separate COM object, so it is wrapped through From instead of
            // returning this wrapper.
            return From(ComObject.Clone());
        }


        [RPC]
        public UIAEnums.TreeScope TreeScope
        {
            // The cast keeps the numeric value, so both TreeScope enums must use the same number
            // for each scope; the same rule holds for AutomationElementMode below.
            get => (UIAEnums.TreeScope)ComObject.TreeScope;
            set => ComObject.TreeScope = (Interop.UIAutomationClient.TreeScope)value;
        }


        [RPC]
        public UIAutomationCondition TreeFilter
        {
            get => UIAutomationCondition.From(ComObject.TreeFilter);
            set => ComObject.TreeFilter = value.GetComObject();
        }


        [RPC]
        public UIAEnums.AutomationElementMode AutomationElementMode
        {
            get => (UIAEnums.AutomationElementMode)ComObject.AutomationElementMode;
            set => ComObject.AutomationElementMode = (Interop.UIAutomationClient.AutomationElementMode)value;
        }
    }
}
