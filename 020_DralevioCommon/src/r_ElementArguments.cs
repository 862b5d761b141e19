/*
 * XmlSerializer reads and writes Path and Type as XML attributes.
 */
using System.Xml.Serialization;

namespace Dralevio.Common
{
  public struct r_ElementArguments
  {
    [XmlAttribute("Path")]
    public string ms_Path;

    [XmlAttribute("Type")]
    public string ms_TypeName;
  }
}
