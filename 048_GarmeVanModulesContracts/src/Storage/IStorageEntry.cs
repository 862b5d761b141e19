/*
 * Declares one stored value as a disposable, lifetime-aware RPC instance. Name and both permanence
 * flags are marked constant and Value is read-write, while Deleted and Changed report removal and
 * value updates.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using System;

namespace GarmeVan.Modules.Contracts.Storage
{
    [RPC("garmeVan.storage.entry")]
    public interface IStorageEntry : IRPCLifeTimeAwareInstance, IDisposable
    {
        [RPC(CacheType = CacheType.Constant)]
        string Name { get; }

        [RPC]
        JToken Value { get; set; }

        [RPC(CacheType = CacheType.Constant)]
        bool IsPermanent { get; }

        [RPC(CacheType = CacheType.Constant)]
        bool IsPermanentEvenAfterCleanup { get; }

        [RPC]
        void Delete();

        [RPC]
        event StorageEntryDeleted Deleted;

        [RPC]
        event StorageEntryChanged Changed;
    }
}
