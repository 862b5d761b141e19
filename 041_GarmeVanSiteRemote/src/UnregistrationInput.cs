namespace GarmeVan.SiteRemote;

/// <summary>
/// Enthält die Daten zur Deregistrierung eines Clients.
/// </summary>
public sealed class UnregistrationInput
{
    /// <summary>
    /// Name des Benutzers beim Server
    /// </summary>
    public string UserName;

    /// <summary>
    /// Jwt-Token für den Benutzer
    /// </summary>
    public string JwtToken;

    /// <summary>
    /// Benutzerpasswort
    /// </summary>
    public string Password;

    /// <summary>
    /// Erstellt Daten zur Deregistrierung mit explizitem Typ.
    /// </summary>
    /// <param name="userName">Der Benutzername</param>
    /// <param name="passwordOrJwtToken">Das Kennwort oder JWtTOKEN, abhängig von <paramref name="type"/>.</param>
    /// <param name="type">Gibt an, ob das Benutzerpasswort oder ein Jwt-Token bereitgestellt werden soll.</param>
    public UnregistrationInput(string userName, string passwordOrJwtToken, RegistrationInputType type)
    {
        UserName = userName;

        // Kennwort oder JwtToken in Abhängigkeit des Typenparameters setzen
        if (type == RegistrationInputType.Jwt)
        {
            JwtToken = passwordOrJwtToken;
            Password = string.Empty;
        }
        else
        {
            Password = passwordOrJwtToken;
            JwtToken = string.Empty;
        }
    }
}
