namespace Dralevio.Configuration.ConfigFile
{
    /// <summary>
    /// Finds the configuration file of a named configuration.
    /// </summary>
    public interface IConfigFileManager
    {
        IConfigFileSource GetConfigFile(string as_Name);
    }
}
