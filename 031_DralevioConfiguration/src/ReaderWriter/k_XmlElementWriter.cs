/*
 * Configuration element writer over XML: named plain values become attributes of the open
 * element, a value without a name becomes its text.
 */
using System.ComponentModel;
using System.Text;
using System.Xml;

namespace Dralevio.Configuration.ReaderWriter
{
    public class k_XmlElementWriter : IConfigurationElementWriter
    {
        private readonly string ms_Path;
        private XmlWriter mk_Writer;

        /// <summary>Writes into the given writer; the writer stays the caller's.</summary>
        public k_XmlElementWriter(XmlWriter ak_Writer)
        {
            mk_Writer = ak_Writer;
        }

        /// <summary>Writes a file at the given path, created by Open.</summary>
        public k_XmlElementWriter(string as_Path)
        {
            ms_Path = as_Path;
        }

        public void Open()
        {
            if (ms_Path != null)
            {
                Close();
                mk_Writer = XmlWriter.Create(ms_Path, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(true) });
            }
        }

        public void Close()
        {
            if (ms_Path != null && mk_Writer != null)
            {
                mk_Writer.Dispose();
                mk_Writer = null;
            }
        }

        public void WriteStartDocument()
        {
            mk_Writer.WriteStartDocument();
        }

        public void WriteEndDocument()
        {
            mk_Writer.WriteEndDocument();
        }

        public void WriteStartElement(string as_Name)
        {
            mk_Writer.WriteStartElement(as_Name);
        }

        public void WriteEndElement()
        {
            mk_Writer.WriteEndElement();
        }

        public void WriteElement(string as_Name, object ak_Value)
        {
            string ls_Text = ak_Value as string ?? TypeDescriptor.GetConverter(ak_Value.GetType()).ConvertToInvariantString(ak_Value);
            if (string.IsNullOrEmpty(as_Name))
            {
                mk_Writer.WriteString(ls_Text);
            }
            else
            {
                mk_Writer.WriteAttributeString(as_Name, ls_Text);
            }
        }
    }
}
