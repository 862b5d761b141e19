using System;
using System.Xml.Serialization;

namespace GarmeVan.Remote.Client;

/// <summary>
/// The Arguments of the ProductComponent in the loader configuration: where the product lives and what it is.
/// </summary>
[XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
public class ProductSettings
{
  public EnvironmentSettings Environment { get; set; }

  public ProductInfoSettings ProductInfo { get; set; }
}

/// <summary>
/// The product's directories and configuration files; values may hold $(Name) variables.
/// </summary>
public class EnvironmentSettings
{
  public string ProductDirectory { get; set; }

  public string ProductConfigDirectory { get; set; }

  public string ProductLicenseDirectory { get; set; }

  public string ProductMainConfigFilePath { get; set; }

  public string ProductLocalConfigFilePath { get; set; }
}

/// <summary>
/// The product's company, name and version (the version as text, as it stands in the configuration).
/// </summary>
public class ProductInfoSettings
{
  public string CompanyName { get; set; }

  public string Name { get; set; }

  public string VersionString { get; set; }

  [XmlIgnore]
  public Version Version => string.IsNullOrEmpty(VersionString) ? null : new Version(VersionString);
}
