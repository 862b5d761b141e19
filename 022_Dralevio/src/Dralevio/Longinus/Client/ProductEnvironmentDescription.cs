using System;

using Dralevio.Common;

namespace Dralevio.Longinus.Client;

/// <summary>
/// The product's environment: directories and configuration files as given (with $(Name) variables), expanded
/// when read; each is also a variable ($(ProductConfigDirectory), ...) for the others.
/// </summary>
public class ProductEnvironmentDescription : k_EnvironmentDescription, IProductEnvironmentDescription
{
  private readonly string _productDirectory;
  private readonly string _productConfigDirectory;
  private readonly string _productMainConfigFilePath;
  private readonly string _productLocalConfigFilePath;
  private readonly string _productLicenseDirectory;

  public ProductEnvironmentDescription(IOperatingSystem operatingSystem, string companyName, string productName, Version productVersion,
    string productDirectory, string productConfigDirectory, string productMainConfigFilePath, string productLocalConfigFilePath,
    string productLicenseDirectory, string appCommonDataDirectory)
    : base(operatingSystem, companyName, productName, productVersion, null)
  {
    _productDirectory = productDirectory;
    _productConfigDirectory = productConfigDirectory;
    _productMainConfigFilePath = productMainConfigFilePath;
    _productLocalConfigFilePath = productLocalConfigFilePath;
    _productLicenseDirectory = productLicenseDirectory;
    if (appCommonDataDirectory != null)
      AppCommonDataDirectory = appCommonDataDirectory;
  }

  public string ProductDirectory => Expand(_productDirectory);

  public string ProductConfigDirectory => Expand(_productConfigDirectory);

  public string ProductMainConfigFilePath => Expand(_productMainConfigFilePath);

  public string ProductLocalConfigFilePath => Expand(_productLocalConfigFilePath);

  public string ProductLicenseDirectory => Expand(_productLicenseDirectory);

  public override bool TryGetUserVariable(string name, out string value)
  {
    switch (name)
    {
      case nameof(ProductDirectory):
        value = ProductDirectory;
        return value != null;
      case nameof(ProductConfigDirectory):
        value = ProductConfigDirectory;
        return value != null;
      case nameof(ProductMainConfigFilePath):
        value = ProductMainConfigFilePath;
        return value != null;
      case nameof(ProductLocalConfigFilePath):
        value = ProductLocalConfigFilePath;
        return value != null;
      case nameof(ProductLicenseDirectory):
        value = ProductLicenseDirectory;
        return value != null;
    }
    return base.TryGetUserVariable(name, out value);
  }

  private string Expand(string path) => path == null ? null : ExpandPath(path);
}
