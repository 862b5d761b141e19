/*
 * Settings for launching an executable file with arguments, verb, working directory and output
 * reporting flags.
 */
namespace GarmeVan.Configuration
{
    public class ExecutableApplicationStartParameters
    {
        /// <summary>
        /// StartAsChildProcess defaults to true; every other flag starts false and every string
        /// null.
        /// </summary>
        public ExecutableApplicationStartParameters()
        {
            this.StartAsChildProcess = true;
        }

        public string Arguments { get; set; }

        public string FilePath { get; set; }

        public bool ReportStandardError { get; set; }

        public bool ReportStandardOut { get; set; }

        public bool StartAsChildProcess { get; set; }

        public bool UseShellExecute { get; set; }

        public string Verb { get; set; }

        public string WorkingDirectory { get; set; }
    }
}
