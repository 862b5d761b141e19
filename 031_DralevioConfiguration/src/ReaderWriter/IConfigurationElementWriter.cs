namespace Dralevio.Configuration.ReaderWriter
{
    /// <summary>
    /// Receives configuration elements; WriteElement writes a named plain value of the open
    /// element, or its content when the name is empty.
    /// </summary>
    public interface IConfigurationElementWriter
    {
        void Open();
        void Close();
        void WriteStartDocument();
        void WriteEndDocument();
        void WriteStartElement(string as_Name);
        void WriteEndElement();
        void WriteElement(string as_Name, object ak_Value);
    }
}
