/*
 * Maps a creation date, an expiration date and a trial flag to XML elements under a data root, and
 * ToString prints the three values one per line.
 */
using System;
using System.Xml.Serialization;

namespace GarmeVan.Common;

[XmlRoot("data")]
public class CheckData
{
    [XmlElement(ElementName = "createdDate")]
    public DateTime CreatedDateUTC;

    [XmlElement(ElementName = "expirationDate")]
    public DateTime ExpirationDateUTC;

    [XmlElement(ElementName = "trial")]
    public bool Trial;

    public override string ToString()
    {
        return string.Format("createdDate: {0}\r\nexpirationDate: {1}\r\ntrial: {2}", CreatedDateUTC, ExpirationDateUTC, Trial);
    }
}
