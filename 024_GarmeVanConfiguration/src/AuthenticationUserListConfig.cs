/*
 * Holds an Id string and a Path string, each passed through unchanged and null until set.
 */
namespace GarmeVan.Configuration
{
    public class AuthenticationUserListConfig
    {
        private string id;
        private string path;

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// No normalisation or existence check is applied to Path.
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
    }
}
