/*
 * Gives the start script and working directory for launching a Node.js application; both may be
 * null.
 */
namespace GarmeVan.Configuration
{
    public class NodeJsApplicationStartParameters
    {
        public string? StartScript
        {
            get;
            set;
        }
        public string? WorkingDirectory
        {
            get;
            set;
        }
    }
}
