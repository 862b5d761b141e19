/*
 * Configuration element whose only content is a default collection of stringLoader children, each
 * naming a loader type; the static constructor registers that collection in the property set
 * returned by Properties.
 */
using System.Configuration;
using Dralevio.Common.Text;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_StringTableSettingsElement:
    ConfigurationElement
  {
    public static readonly ConfigurationProperty StringLoadersProp;
    private static readonly ConfigurationPropertyCollection mk_Properties;

    static k_StringTableSettingsElement()
    {
      // Marked as the default collection, so stringLoader entries appear directly inside this
      // element without a wrapper element.
      StringLoadersProp = new ConfigurationProperty(null, typeof(k_StringLoadersElementCollection),
         null, ConfigurationPropertyOptions.IsDefaultCollection);

      mk_Properties = new ConfigurationPropertyCollection();
      mk_Properties.Add(StringLoadersProp);
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get { return mk_Properties; }
    }

    [ConfigurationProperty(null, IsDefaultCollection = true)]
    public k_StringLoadersElementCollection StringLoaders
    {
      get { return (k_StringLoadersElementCollection)this[StringLoadersProp]; }
      set { this[StringLoadersProp] = value; }
    }
  }
  //=========================================================================
}
