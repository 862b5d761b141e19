/*
 * RPC registry of page automations: callers list them all, add or remove one, and fetch those
 * associated with a given URL string.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.WebPageAutomations;

[RPC("garmeVan.webPageAutomations")]
public interface IWebPageAutomations
{
    [RPC]
    Automation[] All { get; }


    [RPC]
    void AddAutomation(Automation automation);


    [RPC]
    void RemoveAutomation(Automation automation);


    [RPC]
    Automation[] GetAutomations(string url);
}
