namespace GarmeVan.Remote.Client;

/// <summary>
/// A helper for work with the terminal sessions.
/// </summary>
public interface ITerminalSessionHelper
{
  bool IsPhysicalConsoleActive();

  /// <returns>False, if the physical console is not attached.</returns>
  bool IsPhysicalConsoleExist();
}
