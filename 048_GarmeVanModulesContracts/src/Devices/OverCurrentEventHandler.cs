namespace GarmeVan.Modules.Contracts.Devices
{
  public delegate void OverCurrentEventHandler();
}
