using System;
using JsonRPC;

namespace GarmeVan.Common.Contracts
{
    public delegate void ContentConfigurationChangedEventHandler(string name);

    public delegate void ContentUpdatedEventHandler(ConfigurationResult[] updates, bool restartRequired);

    /// <summary>The content service's contract (034 ContentServiceEndpoint; used by 039).</summary>
    [RPC("garmeVan.contentService")]
    public interface IContentService
    {
        [RPC]
        ContentServiceState State { get; }

        [RPC]
        string[] ConfigurationNames { get; }

        [RPC]
        ContentProjectConfiguration GetConfigurationByName(string name);

        [RPC]
        void SetIsUserActive(bool value);

        [RPC]
        void Reset();

        [RPC]
        event EventHandler<EventArgs> StateChanged;

        [RPC]
        event EventHandler<EventArgs> ActiveStateChanged;

        [RPC]
        event ContentConfigurationChangedEventHandler ConfigurationChanged;

        [RPC]
        event ContentUpdatedEventHandler ContentUpdated;
    }
}
