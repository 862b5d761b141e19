/*
 * Plain account settings; the nullable flags let Elevated, LoadUserProfile and UiAccess stay unset
 * rather than false.
 */
namespace GarmeVan.Configuration
{
    public class RunAsConfig
    {
        public string Domain { get; set; }

        public bool? Elevated { get; set; }

        public bool? LoadUserProfile { get; set; }

        public string Password { get; set; }

        public bool? UiAccess { get; set; }

        public string UserName { get; set; }
    }
}
