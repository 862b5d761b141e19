namespace Dralevio.Configuration.ReaderWriter
{
    /// <summary>
    /// The default configuration reader: the XML document at a URI or path.
    /// </summary>
    public class k_XmlUriConfigurationReader : k_XmlElementReader
    {
        public k_XmlUriConfigurationReader(string as_Uri) : base(as_Uri)
        {
        }
    }
}
