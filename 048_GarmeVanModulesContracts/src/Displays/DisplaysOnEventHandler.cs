/*
 * Parameterless callbacks for displays turning on and off.
 */
namespace GarmeVan.Modules.Contracts.Displays
{
  public delegate void DisplaysOnEventHandler();

  public delegate void DisplaysOffEventHandler();
}
