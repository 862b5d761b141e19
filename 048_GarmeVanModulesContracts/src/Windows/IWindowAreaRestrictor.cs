using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.windows.areaRestrictor")]
public interface IWindowAreaRestrictor : IWindowHandler<WindowAreaRestrictionRule>
{
}
