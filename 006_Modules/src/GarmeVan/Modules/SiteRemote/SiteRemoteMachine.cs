using System;

namespace GarmeVan.Modules.SiteRemote
{
  public class SiteRemoteMachine
  {

    public string DisplayName { get; set; }

    public Guid Guid { get; set; }

    public int Id { get; set; }

    public int TeamId { get; set; }

  }
}
