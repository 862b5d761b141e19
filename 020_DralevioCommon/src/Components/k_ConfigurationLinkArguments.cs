using System.Xml.Serialization;

namespace Dralevio.Common.Components
{
  /// <summary>
  /// Component arguments that point at an element of a named configuration (read through the
  /// registered IConfigurationManager).
  /// </summary>
  [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
  public class k_ConfigurationLinkArguments
  {
    [XmlElement("Name")]
    public string Name { get; set; }

    [XmlElement("Path")]
    public string Path { get; set; }
  }
}
