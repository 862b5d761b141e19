namespace Dralevio.Configuration.ConfigFile
{
    /// <summary>
    /// A configuration file as raw bytes: the current content, and new content that replaces it.
    /// </summary>
    public interface IConfigFileSource
    {
        byte[] ReadFile();
        void WriteNewFile(byte[] ak_Bytes);
    }
}
