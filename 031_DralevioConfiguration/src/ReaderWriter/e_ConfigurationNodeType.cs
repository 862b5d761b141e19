namespace Dralevio.Configuration.ReaderWriter
{
    public enum e_ConfigurationNodeType
    {
        None,
        Element,
        Attribute,
        Text,
        EndElement
    }
}
