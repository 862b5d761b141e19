/*
 * Configuration element reader over XML: elements are nodes named after their local name, their
 * attributes follow them as nodes of their own, text content is a node with an empty name, and
 * every element, empty ones too, ends with an end node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace Dralevio.Configuration.ReaderWriter
{
    public class k_XmlElementReader : k_ConfigurationElementReaderBase
    {
        private readonly string ms_Uri;
        private XmlReader mk_Reader;
        private List<KeyValuePair<string, string>> mk_Attributes = new List<KeyValuePair<string, string>>();
        private int mi_Attribute = -1;
        private bool mb_EmptyEnd;

        /// <summary>Reads from the element the given reader stands on; the reader stays the caller's.</summary>
        public k_XmlElementReader(XmlReader ak_Reader)
        {
            mk_Reader = ak_Reader;
            Enter();
        }

        /// <summary>Reads the document at the given URI or path, opened by Open.</summary>
        public k_XmlElementReader(string as_Uri)
        {
            ms_Uri = as_Uri;
        }

        public override void Open()
        {
            if (ms_Uri == null)
            {
                return;
            }
            Close();
            var lk_Settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, IgnoreProcessingInstructions = true, DtdProcessing = DtdProcessing.Ignore };
            mk_Reader = XmlReader.Create(ms_Uri, lk_Settings);
            mk_Reader.MoveToContent();
            Enter();
        }

        public override void Close()
        {
            if (ms_Uri != null && mk_Reader != null)
            {
                mk_Reader.Dispose();
                mk_Reader = null;
            }
        }

        public override void Dispose()
        {
            Close();
        }

        public override bool Reset()
        {
            if (ms_Uri == null)
            {
                return false;
            }
            Open();
            return Type == e_ConfigurationNodeType.Element;
        }

        public override string Name
        {
            get
            {
                if (mi_Attribute >= 0)
                {
                    return mk_Attributes[mi_Attribute].Key;
                }
                return Type == e_ConfigurationNodeType.Text || mk_Reader == null ? "" : mk_Reader.LocalName;
            }
        }

        public override e_ConfigurationNodeType Type
        {
            get
            {
                if (mi_Attribute >= 0)
                {
                    return e_ConfigurationNodeType.Attribute;
                }
                if (mb_EmptyEnd)
                {
                    return e_ConfigurationNodeType.EndElement;
                }
                switch (mk_Reader?.NodeType)
                {
                    case XmlNodeType.Element: return e_ConfigurationNodeType.Element;
                    case XmlNodeType.EndElement: return e_ConfigurationNodeType.EndElement;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace: return e_ConfigurationNodeType.Text;
                    default: return e_ConfigurationNodeType.None;
                }
            }
        }

        public override bool MoveToNext()
        {
            if (mk_Reader == null)
            {
                return false;
            }
            if (mi_Attribute >= 0 || (Type == e_ConfigurationNodeType.Element && !mb_EmptyEnd))
            {
                if (++mi_Attribute < mk_Attributes.Count)
                {
                    return true;
                }
                mi_Attribute = -1;
                if (mk_Reader.IsEmptyElement)
                {
                    mb_EmptyEnd = true;
                    return true;
                }
            }
            return ReadNode();
        }

        public override bool Skip()
        {
            if (mk_Reader == null)
            {
                return false;
            }
            if (mi_Attribute < 0 && Type == e_ConfigurationNodeType.Element && !mk_Reader.IsEmptyElement)
            {
                // Move onto the end node of this element, then past it.
                int li_Depth = mk_Reader.Depth;
                while (mk_Reader.Read() && !(mk_Reader.NodeType == XmlNodeType.EndElement && mk_Reader.Depth == li_Depth))
                {
                }
                return ReadNode();
            }
            if (mi_Attribute < 0 && Type == e_ConfigurationNodeType.Element)
            {
                return ReadNode();
            }
            return MoveToNext();
        }

        /// <summary>
        /// Reads the current attribute, text, or the text content of the current element, as the
        /// given type. On success the cursor moves past the value; on failure it stays on the
        /// value's last node, so that MoveToNext steps over it.
        /// </summary>
        public override bool TryReadValue(Type ak_Type, ref object ak_Object)
        {
            string ls_Text;
            switch (Type)
            {
                case e_ConfigurationNodeType.Attribute:
                    ls_Text = mk_Attributes[mi_Attribute].Value;
                    break;
                case e_ConfigurationNodeType.Text:
                    ls_Text = mk_Reader.Value;
                    break;
                case e_ConfigurationNodeType.Element:
                    ls_Text = "";
                    if (mk_Reader.IsEmptyElement)
                    {
                        mb_EmptyEnd = true;
                        break;
                    }
                    int li_Depth = mk_Reader.Depth;
                    while (mk_Reader.Read() && !(mk_Reader.NodeType == XmlNodeType.EndElement && mk_Reader.Depth == li_Depth))
                    {
                        if (mk_Reader.Depth == li_Depth + 1 && Type == e_ConfigurationNodeType.Text)
                        {
                            ls_Text += mk_Reader.Value;
                        }
                    }
                    break;
                default:
                    return false;
            }

            if (!TryConvert(ls_Text, ak_Type, out object lk_Value))
            {
                return false;
            }
            ak_Object = lk_Value;
            MoveToNext();
            return true;
        }

        private static bool TryConvert(string as_Text, Type ak_Type, out object ak_Value)
        {
            ak_Value = as_Text;
            if (ak_Type == typeof(string) || ak_Type == typeof(object))
            {
                return true;
            }
            try
            {
                ak_Value = ak_Type.IsEnum ? Enum.Parse(ak_Type, as_Text) : TypeDescriptor.GetConverter(ak_Type).ConvertFromInvariantString(as_Text);
                return true;
            }
            catch (Exception)
            {
                ak_Value = null;
                return false;
            }
        }

        /// <summary>Steps to the next node that is not whitespace, a comment or a declaration.</summary>
        private bool ReadNode()
        {
            mb_EmptyEnd = false;
            mi_Attribute = -1;
            while (mk_Reader.Read())
            {
                if (mk_Reader.NodeType == XmlNodeType.Element || mk_Reader.NodeType == XmlNodeType.EndElement || Type == e_ConfigurationNodeType.Text)
                {
                    Enter();
                    return true;
                }
            }
            return false;
        }

        /// <summary>Collects the attributes of the element the reader stands on, namespace declarations left out.</summary>
        private void Enter()
        {
            mk_Attributes = new List<KeyValuePair<string, string>>();
            if (mk_Reader.NodeType == XmlNodeType.Element && mk_Reader.MoveToFirstAttribute())
            {
                do
                {
                    if (mk_Reader.Prefix != "xmlns" && mk_Reader.LocalName != "xmlns")
                    {
                        mk_Attributes.Add(new KeyValuePair<string, string>(mk_Reader.LocalName, mk_Reader.Value));
                    }
                }
                while (mk_Reader.MoveToNextAttribute());
                mk_Reader.MoveToElement();
            }
        }
    }
}
