/*
 * Creates a message client proxy for an address, and removes a batch of proxies where a failure
 * removing one is ignored so the rest still get removed.
 */
namespace GarmeVan.Modules.MessageClientProxies
{
  using GarmeVan.Modules.Contracts.MessageClientProxies;

  public class MessageClientProxies : IMessageClientProxies
  {
    public IMessageClientProxy Create(string address)
    {
      return new MessageClientProxy(address);
    }

    public void RemoveAll(IMessageClientProxy[] proxies)
    {
      foreach (var proxy in proxies)
        try
        {
          proxy.Remove();
        }   
        catch
        {}
    }
  }
}
