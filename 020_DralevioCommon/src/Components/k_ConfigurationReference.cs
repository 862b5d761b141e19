/*
 * Holds TArguments read from XML, either inline as the element content or as a ConfigurationName
 * and ConfigurationPath pair that is resolved later through a service locator's configuration
 * manager.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Dralevio.Common.Components {
  /******************************************************************************/
  [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.example/Pcf/LoaderConfig/2006")]
  public class k_ConfigurationReference<TArguments> : IXmlSerializable 
    where TArguments : class {

    private TArguments                  mk_Arguments;
    private string                      ms_ConfigurationName;
    private string                      ms_ConfigurationPath;

    public XmlSchema GetSchema() {
      return null;
    }

    public void ReadXml(XmlReader ak_Reader) {
      // A non-empty ConfigurationName means reference mode: the element body is skipped and only
      // the path is kept. Otherwise the current element itself is deserialized as TArguments.
      ms_ConfigurationName = ak_Reader.GetAttribute("ConfigurationName");
      // if specified use configuration lookup only
      if (!string.IsNullOrEmpty(ms_ConfigurationName)) {
        ms_ConfigurationPath = ak_Reader.GetAttribute("ConfigurationPath");
        ak_Reader.Skip();
      } else {
        // else use inline configuration
        var lk_Serializer = new XmlSerializer(typeof(TArguments));
        mk_Arguments = (TArguments)lk_Serializer.Deserialize(ak_Reader);
      }
    }

    public void WriteXml(XmlWriter ak_Writer) {
    }

    public TArguments GetArguments(IServiceLocator ak_SvLocator) {
      // Inline arguments are returned directly. A looked-up result is kept after the first
      // non-null answer, while a null answer is looked up again on the next call.
      if (mk_Arguments == null)
        mk_Arguments = ak_SvLocator.GetConfigurationElement<TArguments>(ms_ConfigurationName, ms_ConfigurationPath);
      return mk_Arguments;
    }

  }
}
