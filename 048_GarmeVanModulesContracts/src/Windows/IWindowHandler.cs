/*
 * Generic rule store for window handlers. Rules are added singly or in bulk, removed, cleared and
 * listed, GetMatchingRules returns those that apply to a window, and Enabled switches the handler.
 */
using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Windows;

public interface IWindowHandler<TRule> where TRule : IWindowRule
{
    [RPC]
    bool Enabled { get; set; }


    /// <summary>
    /// Every rule-changing call here passes CacheType.ONLY_ONCE plus true, the same RPC settings
    /// IWindow uses for its z-order and close calls.
    /// </summary>
    [RPC(CacheType.ONLY_ONCE, true)]
    void AddRules(TRule[] rules);


    [RPC(CacheType.ONLY_ONCE, true)]
    void AddRule(TRule rule);


    [RPC(CacheType.ONLY_ONCE, true)]
    void RemoveRule(TRule rule);


    [RPC(CacheType.ONLY_ONCE, true)]
    void ClearRules();


    [RPC]
    TRule[] Rules { get; }


    [RPC]
    TRule[] GetMatchingRules(IWindow window);
}
