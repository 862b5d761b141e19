/*
 * Exposes an Addon to JSON-RPC clients as IExternalAddon, with its lifetime bound to the owning
 * client connection. The constructor is internal, so only this assembly creates instances. Name
 * and Priority only forward to the base class.
 */
using System;
using GarmeVan.UIAutomation.Conditions;
using JsonRPC;

namespace GarmeVan.ScreenReader.Addons
{
    public sealed class ExternalAddon : Addon, IExternalAddon, IAddon, IRPCLifeTimeBoundToOwningClientConnection, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
    {
        internal ExternalAddon(ScreenReader screenReader, string name, int priority) : base(screenReader, name, priority)
        {
        }

        #region [ IExternalAddon ]
        public string Name { get { return base.Name; } set { base.Name = value; } }
        public int Priority { get { return base.Priority; } set { base.Priority = value; } }
        #endregion
    }
}
