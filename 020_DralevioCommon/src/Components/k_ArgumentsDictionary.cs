/*
 * XML-readable name/value dictionary loaded from an Arguments element in the loader configuration
 * namespace; only reading works, and WriteXml throws. ReadXml replaces any existing dictionary
 * with a new one. It adds each Argument child's Name attribute together with a value taken from
 * the Value attribute, or from the element's text when that attribute is absent.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;

namespace Dralevio.Common.Components
{
  //=========================================================================
  [XmlRoot("Arguments",
            Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
  public class k_ArgumentsDictionary:
    IXmlSerializable
  {
    private IDictionary<string, string> mk_Arguments = null;

    //-----------------------------------------------------------------------
    public IDictionary<string, string> Arguments
    {
      get { return mk_Arguments; }
      set { mk_Arguments = value; }
    }

    //-----------------------------------------------------------------------
    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader ak_Reader)
    {
      mk_Arguments = new Dictionary<string, string> ();
      ak_Reader.MoveToContent();
      // The empty flag must be captured before Read moves past the start tag; an empty wrapper
      // such as <Arguments/> leaves an empty dictionary and no end tag to consume.
      bool lb_WrapperEmpty = ak_Reader.IsEmptyElement;
      ak_Reader.Read();
      if (lb_WrapperEmpty)
      {
        return;
      }
      while (ak_Reader.NodeType != XmlNodeType.EndElement)
      {
        if (ak_Reader.NodeType == XmlNodeType.Element &&
          ak_Reader.Name == "Argument")
        {
          string ls_ArgumentName = ak_Reader.GetAttribute("Name");
          string ls_ArgumentValue = ak_Reader.GetAttribute("Value");
          bool lb_ContentRead = false;
          if (!ak_Reader.IsEmptyElement)
          {
            // A Value attribute wins over element text, and the content is then skipped;
            // ReadElementContentAsString and Skip both leave the reader on the next node, so the
            // loop continues without another Read.
            if (ls_ArgumentValue == null)
            {
              ls_ArgumentValue = ak_Reader.ReadElementContentAsString();
            }
            else
            {
              ak_Reader.Skip();
            }
            lb_ContentRead = true;
          }
          if (ls_ArgumentName != null)
          {
            // Dictionary.Add throws on a duplicate Name; an Argument without a Name is ignored,
            // and an empty Argument without a Value stores null.
            mk_Arguments.Add(ls_ArgumentName, ls_ArgumentValue);
          }
          if (lb_ContentRead)
          {
            continue;
          }
        }
        // Reaching the end of input stops parsing without consuming an end tag.
        if (!ak_Reader.Read())
        {
          return;
        }
      }
      ak_Reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter ak_Writer)
    {
      throw new NotImplementedException("ArgumentsDictionary does not support serialization.");
    }
  }
  //=========================================================================
}
