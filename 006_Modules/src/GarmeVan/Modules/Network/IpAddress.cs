/*
 * Captures an IPAddress as its text form and address family, so callers keep plain values. The
 * implicit conversion maps null to null, while the constructor needs a non-null address.
 */
namespace GarmeVan.Modules.Network
{
  using System.Net;
  using System.Net.Sockets;

  using GarmeVan.Modules.Contracts.Network;

  public class IpAddress : IIpAddress
  {
    private readonly AddressFamily addressFamily;
    private readonly string address;

    public IpAddress(IPAddress address)
    {
      this.address = address.ToString();
      this.addressFamily = address.AddressFamily;
    }

    public static implicit operator IpAddress(IPAddress address)
    {
      if (address == null)
        return null;

      return new IpAddress(address);
    }

    public AddressFamily AddressFamily
    {
      get
      {
        return this.addressFamily;
      }
    }

    public string Address
    {
      get
      {
        return this.address;
      }
    }
  }
}
