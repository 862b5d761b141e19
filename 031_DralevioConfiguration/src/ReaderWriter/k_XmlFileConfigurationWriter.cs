namespace Dralevio.Configuration.ReaderWriter
{
    /// <summary>
    /// The default configuration writer: an XML file at a path.
    /// </summary>
    public class k_XmlFileConfigurationWriter : k_XmlElementWriter
    {
        public k_XmlFileConfigurationWriter(string as_Path) : base(as_Path)
        {
        }
    }
}
