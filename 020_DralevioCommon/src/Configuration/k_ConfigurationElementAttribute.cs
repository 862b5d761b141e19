/*
 * Attribute carrying a name, which the protected constructor of k_ConfigurationElementCollection
 * uses as the child element name.
 */
using System;

namespace Dralevio.Common.Configuration
{
  /// <summary>
  /// Used for configuration file input specifying expected section associated with the type
  /// </summary>
  public class k_ConfigurationElementAttribute : Attribute
  {
    public readonly string Name;
    public k_ConfigurationElementAttribute(string as_Name)
    {
      Name = as_Name;
    }
  }

}
