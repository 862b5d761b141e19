/*
 * Chooses between password-only and user-based authentication as a plain value set.
 */
namespace GarmeVan.Configuration
{


    public enum AuthenticationMode
    {
        PasswordOnly,
        User
    }
}
