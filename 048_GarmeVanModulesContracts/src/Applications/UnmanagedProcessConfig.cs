/*
 * Holds the settings for launching a process: arguments, file path, working directory, verb and
 * whether to use the shell. Every property is a plain store with no validation; the strings start
 * as null and UseShellExecute starts as false.
 */
namespace GarmeVan.Modules.Contracts.Applications
{
    public class UnmanagedProcessConfig
    {
        /// <summary>
        /// Kept as one string, so whoever builds it must split and quote the separate arguments.
        /// </summary>
        private string arguments;
        private string filePath;
        private string workingDirectory;
        private string verb;
        private bool useShellExecute;

        public string Arguments
        {
            get
            {
                return this.arguments;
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
                return this.filePath;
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
                return this.workingDirectory;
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
                return this.verb;
            }

            set
            {
                this.verb = value;
            }
        }

        /// <summary>
        /// Stored independently of Verb; nothing in this type checks that the two settings agree.
        /// </summary>
        public bool UseShellExecute
        {
            get
            {
                return this.useShellExecute;
            }

            set
            {
                this.useShellExecute = value;
            }
        }
    }
}
