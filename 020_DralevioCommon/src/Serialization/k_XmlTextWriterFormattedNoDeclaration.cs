using System.Xml;
using System.Xml.Serialization;

namespace Dralevio.Common.Serialization
{
    public class k_XmlTextWriterFormattedNoDeclaration : XmlTextWriter
    {
        public k_XmlTextWriterFormattedNoDeclaration(System.IO.TextWriter w) : base(w)
        {
            this.Formatting = Formatting.Indented;
        }

        public override void WriteStartDocument()
        {
            //Override method to to write nothing to suppress the declaration node.
        }
    }
}
