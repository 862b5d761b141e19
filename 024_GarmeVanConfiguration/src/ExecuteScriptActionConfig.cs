namespace GarmeVan.Configuration
{
    /// <summary>
    /// Represents the configuration of the ExecuteScript action.
    /// </summary>
    public class ExecuteScriptActionConfig
    {
        /// <summary>
        /// Gets or sets the script which shall be executed.
        /// </summary>
        public string? Script { get; set; }
    }
}
