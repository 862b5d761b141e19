namespace GarmeVan.Configuration
{
    /// <summary>
    /// Provides settings to manage application processes.
    /// </summary>
    public class ProcessesConfig
    {
        #region Field(s)

        /// <summary>
        /// Process blocking configuration.
        /// </summary>
        private ProcessBlockerConfig _blocker;

        #endregion

        #region Property

        /// <summary>
        /// Process blocking configuration.
        /// </summary>
        public ProcessBlockerConfig Blocker
        {
            get
            {
                return _blocker;
            }
            set
            {
                _blocker = value;
            }
        }

        #endregion
    }
}
