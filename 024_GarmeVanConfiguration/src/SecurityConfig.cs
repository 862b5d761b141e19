/*
 * Groups seven security sub-sections into one object whose properties only store and return their
 * backing fields, with no validation and no defaults set here.
 */
namespace GarmeVan.Configuration
{
    public class SecurityConfig
	{
        #region Fields (7)

        /// <summary>
        /// Each sub-section starts at its type's default and is independent of the others;
        /// assigning one never affects another, so a caller reading, say, Password must handle the
        /// case where it was never set.
        /// </summary>
        private AntiSabotageConfig antiSabotage;
        private InputRestrictionsConfig inputRestrictions;
        private ObjectModelAccessConfig objectModelAccess;
        private PasswordConfig password;
        private PlugAndPlayConfig plugAndPlay;
        private ProcessesConfig processes;
        private WindowManagemementConfig windowManagement;

        #endregion Fields

        #region Properties (7)

        public AntiSabotageConfig AntiSabotage
        {
            get { return this.antiSabotage; }
            set { this.antiSabotage = value; }
        }

        public InputRestrictionsConfig InputRestrictions
        {
            get { return this.inputRestrictions; }
            set { this.inputRestrictions = value; }
        }

        public ObjectModelAccessConfig ObjectModelAccess
        {
            get { return this.objectModelAccess; }
            set { this.objectModelAccess = value; }
        }

        public PasswordConfig Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        public PlugAndPlayConfig PlugAndPlay
        {
            get { return this.plugAndPlay; }
            set { this.plugAndPlay = value; }
        }

        public ProcessesConfig Processes
        {
            get { return this.processes; }
            set { this.processes = value; }
        }

        public WindowManagemementConfig WindowManagement
        {
            get { return this.windowManagement; }
            set { this.windowManagement = value; }
        }

        #endregion Properties
    }
}
