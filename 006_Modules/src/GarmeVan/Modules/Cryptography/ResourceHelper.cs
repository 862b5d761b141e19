namespace GarmeVan.Modules.Cryptography
{
    // The default string-cipher secret (salt, password and how the key is derived from them and the
    // machine's accounts) is not in the repository: these members hold type defaults only.
    internal static class ResourceHelper
    {
        internal static readonly string StringCipherResourceDefaultSalt = default;

        internal static readonly string EncryptionPasswordDefault = default;

        internal static string DeriveEncryptionKey(string salt, string password, string accountsInfo) => default;
    }

    internal static class PasswordProvider
    {
        internal static string GetWindowsAccountsInfo() => default;
    }
}
