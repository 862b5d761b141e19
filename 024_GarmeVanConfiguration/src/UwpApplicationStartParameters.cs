/*
 * Start settings for a UWP application: its package name, an argument string, and whether it runs
 * as a child process.
 */
namespace GarmeVan.Configuration
{
    public class UwpApplicationStartParameters
    {
        #region Properties

        public string Arguments { get; set; }

        public UwpPackageName PackageName { get; set; }

        public bool StartAsChildProcess { get; set; }

        #endregion
    }
}
