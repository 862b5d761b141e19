using GarmeVan.Modules.Contracts.SiteRemote;

namespace GarmeVan.Modules.SiteRemote
{
  public class SiteRemoteUser
  {
    public int Id { get; set; }

    public SiteRemoteUserRights Rights { get; set; }

    public int TeamId { get; set; }

    public string UserName { get; set; }

  }
}
