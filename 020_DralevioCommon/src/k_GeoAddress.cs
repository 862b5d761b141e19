/*
 * Postal address extended with a second street line and latitude/longitude, and converted to and
 * from a flat run of XML child elements. ToXml writes eight elements in a fixed order, while
 * FromXml accepts them in any order, skips unknown elements and stops at the first end element it
 * meets. Street1 joins the inherited Street and HouseNumber into one line, so a round trip through
 * XML folds the house number into Street. Equality compares all text fields and both coordinates,
 * but IsEmpty checks only the text fields.
 */
using System;
using System.Xml;

namespace Dralevio.Common
{
  public class k_GeoAddress : PostalAddress, IGeoAddress, IEquatable<IGeoAddress>
  {
    /// <summary>
    /// The reader should sit on the first child element, or on whitespace before it. Reading stops
    /// on the enclosing end element without consuming it, or at end of input or a read error, and
    /// returns whatever fields have been filled by then.
    /// </summary>
    public static k_GeoAddress FromXml(XmlReader ak_XmlReader)
    {
      k_GeoAddress lk_GeoAddress = new();

      while (ak_XmlReader.NodeType != XmlNodeType.EndElement)
        if (ak_XmlReader.NodeType == XmlNodeType.Element)
        {
          try
          {
            // ReadElementContentAs* and Skip each consume the whole element including its end tag,
            // so the loop needs no extra Read after them.
            switch (ak_XmlReader.Name)
            {
              case "country": lk_GeoAddress.Country = ak_XmlReader.ReadElementContentAsString(); break;
              case "state": lk_GeoAddress.State = ak_XmlReader.ReadElementContentAsString(); break;
              case "postalcode": lk_GeoAddress.PostalCode = ak_XmlReader.ReadElementContentAsString(); break;
              case "city": lk_GeoAddress.City = ak_XmlReader.ReadElementContentAsString(); break;
              case "street1": lk_GeoAddress.Street1 = ak_XmlReader.ReadElementContentAsString(); break;
              case "street2": lk_GeoAddress.Street2 = ak_XmlReader.ReadElementContentAsString(); break;
              case "latitude": lk_GeoAddress.Latitude = ak_XmlReader.ReadElementContentAsDouble(); break;
              case "longitude": lk_GeoAddress.Longitude = ak_XmlReader.ReadElementContentAsDouble(); break;
              default: ak_XmlReader.Skip(); break;
            }
          }
          catch (XmlException)
          {
            // After a failed number parse, if the reader stands on the closing tag of latitude or
            // longitude, it is read past so that the loop does not end there; the coordinate keeps
            // its previous value, 0 for a new instance.
            if (ak_XmlReader.NodeType == XmlNodeType.EndElement && ak_XmlReader.Name is "latitude" or "longitude")
              ak_XmlReader.Read();
          }
        }
        else
        {
          try
          {
            // Non-element nodes such as whitespace, text or comments are stepped over; end of
            // input or malformed XML ends parsing.
            if (!ak_XmlReader.Read())
              break;
          }
          catch (XmlException)
          {
            break;
          }
        }

      return lk_GeoAddress;
    }

    public static void ToXml(IGeoAddress ak_GeoAddress, XmlWriter ak_XmlWriter)
    {
      // A null value is written as an empty element, which FromXml reads back as "", not null.
      ak_XmlWriter.WriteElementString("country", ak_GeoAddress.Country);
      ak_XmlWriter.WriteElementString("state", ak_GeoAddress.State);
      ak_XmlWriter.WriteElementString("postalcode", ak_GeoAddress.PostalCode);
      ak_XmlWriter.WriteElementString("city", ak_GeoAddress.City);
      ak_XmlWriter.WriteElementString("street1", ak_GeoAddress.Street1);
      ak_XmlWriter.WriteElementString("street2", ak_GeoAddress.Street2);
      // XmlConvert writes culture-invariant numbers, which ReadElementContentAsDouble parses back.
      ak_XmlWriter.WriteElementString("latitude", XmlConvert.ToString(ak_GeoAddress.Latitude));
      ak_XmlWriter.WriteElementString("longitude", XmlConvert.ToString(ak_GeoAddress.Longitude));
    }

    public k_GeoAddress()
    {}

    /// <summary>
    /// Uses default coordinates, so latitude and longitude are 0.
    /// </summary>
    public k_GeoAddress(string as_Country, string as_State, string as_PostalCode,
        string as_City, string as_Street1, string as_Street2)
        : this(as_Country, as_State, as_PostalCode, as_City, as_Street1, as_Street2, new r_GeoCoordinates())
    { }

    public k_GeoAddress(string as_Country, string as_State, string as_PostalCode,
        string as_City, string as_Street1, string as_Street2, r_GeoCoordinates ar_Coordinates)
    {
      Country = as_Country;
      State = as_State;
      PostalCode = as_PostalCode;
      City = as_City;
      // Sets Street directly rather than through Street1, so HouseNumber is not cleared here.
      Street = as_Street1;
      Street2 = as_Street2;
      Longitude = ar_Coordinates.Longitude;
      Latitude = ar_Coordinates.Latitude;
    }

    public void ToXml(XmlWriter ak_XmlWriter)
        => ToXml(this, ak_XmlWriter);

    public string Street1
    {
      // Example: Street "Main St" with HouseNumber "12" gives "Main St 12"; a house number alone
      // gives "12".
      get => string.IsNullOrEmpty(HouseNumber) ? Street : (string.IsNullOrEmpty(Street) ? HouseNumber : $"{Street} {HouseNumber}");
      set
      {
        Street = value;
        // Clearing HouseNumber makes the getter return exactly the value that was set.
        HouseNumber = null;
      }
    }

    public string Street2 { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    /// <summary>
    /// Coordinates are ignored, so an address that has only latitude and longitude still counts as
    /// empty.
    /// </summary>
    public bool IsEmpty
    {
      get => string.IsNullOrEmpty(Country)
          && string.IsNullOrEmpty(State)
          && string.IsNullOrEmpty(PostalCode)
          && string.IsNullOrEmpty(City)
          && string.IsNullOrEmpty(Street)
          && string.IsNullOrEmpty(HouseNumber)
          && string.IsNullOrEmpty(Street2);
    }

    public override bool Equals(object ak_Object)
    {
      if (ak_Object is not IGeoAddress)
        return false;

      return Equals(ak_Object as IGeoAddress);
    }

    /// <summary>
    /// Hashes only the text fields, and fields that compare equal give equal text, so objects that
    /// are Equals hash alike. A null part adds nothing to the string.
    /// </summary>
    public override int GetHashCode()
      => (Country + State + PostalCode + City + Street1 + Street2).GetHashCode();

    /// <summary>
    /// Compares the combined Street1, so Street "Main St" with HouseNumber "12" equals an address
    /// whose Street1 was set to "Main St 12". Coordinates are compared with ==, so a NaN coordinate
    /// makes the address unequal even to itself.
    /// </summary>
    public bool Equals(IGeoAddress ak_Other)
      => Country == ak_Other.Country
          && State == ak_Other.State
          && PostalCode == ak_Other.PostalCode
          && City == ak_Other.City
          && Street1 == ak_Other.Street1
          && Street2 == ak_Other.Street2
          && Latitude == ak_Other.Latitude
          && Longitude == ak_Other.Longitude;
  }
}
