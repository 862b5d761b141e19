using Dralevio.Common;

namespace Dralevio.Longinus.Client;

/// <summary>
/// The environment of the product: the application environment plus the product's configuration directory.
/// </summary>
public interface IProductEnvironmentDescription : IEnvironmentDescription
{
  string ProductConfigDirectory { get; }
}
