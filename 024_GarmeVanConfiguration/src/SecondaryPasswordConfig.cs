/*
 * Holds a secondary password Value together with four independent bool flags; all flags start
 * false and nothing here stops several from being true at once.
 */
namespace GarmeVan.Configuration
{
    public class SecondaryPasswordConfig
	{
        #region Fields (5)

        private bool exitGarmeVan;
        private bool logOffUser;
        private bool restartComputer;
        private bool turnOffComputer;
        /// <summary>
        /// Typed object, so Value may hold a string or any other value; the field shares its name
        /// with the setter's implicit value parameter, which is why the setter must write
        /// this.value.
        /// </summary>
        private object value;

        #endregion Fields

        #region Properties (5)

        public bool ExitGarmeVan
        {
            get { return this.exitGarmeVan; }
            set { this.exitGarmeVan = value; }
        }

        public bool LogOffUser
        {
            get { return this.logOffUser; }
            set { this.logOffUser = value; }
        }

        public bool RestartComputer
        {
            get { return this.restartComputer; }
            set { this.restartComputer = value; }
        }

        public bool TurnOffComputer
        {
            get { return this.turnOffComputer; }
            set { this.turnOffComputer = value; }
        }

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        #endregion Properties
    }
}
