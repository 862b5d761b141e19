namespace Dralevio.Configuration.Manager
{
    /// <summary>
    /// Named configurations of a process and the elements in them.
    /// </summary>
    public interface IConfigurationManager
    {
        string DefaultConfigurationName { get; }
        void AddConfiguration(string as_Name, IConfiguration ak_Configuration);
        IConfiguration GetConfiguration(string as_Name);
        T GetElement<T>(string as_ConfigurationName, string as_ElementPath) where T : class;
        T TryGetElement<T>(string as_ConfigurationName, string as_ElementPath) where T : class;
    }
}
