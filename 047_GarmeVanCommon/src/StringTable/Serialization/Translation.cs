/*
 * XML-serialized entry, with Id as an attribute and Text as the element text content.
 */
using System.Xml.Serialization;

namespace GarmeVan.Common.StringTable.Serialization
{
	public class Translation
	{
		[XmlAttribute]
		public string Id;

		[XmlText]
		public string Text;
	}
}
