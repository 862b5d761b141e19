namespace GarmeVan.Modules.Contracts.Applications
{
    public class UnmanagedProcessConfig
    {
        private string arguments;
        private string filePath;
        private string workingDirectory;
        private string verb;
        private bool useShellExecute;

        public string Arguments
        {
            get
            {
                string result = this.arguments;
                return result;
            }

            set
            {
                this.arguments = value;
            }
        }

        public string FilePath
        {
            get
            {
                string result = this.filePath;
                return result;
            }

            set
            {
                this.filePath = value;
            }
        }

        public string WorkingDirectory
        {
            get
            {
                string result = this.workingDirectory;
                return result;
            }

            set
            {
                this.workingDirectory = value;
            }
        }

        public string Verb
        {
            get
            {
                string result = this.verb;
                return result;
            }

            set
            {
                this.verb = value;
            }
        }

        public bool UseShellExecute
        {
            get
            {
                bool result = this.useShellExecute;
                return result;
            }

            set
            {
                this.useShellExecute = value;
            }
        }
    }
}
