using JsonRPC;

using GarmeVan.Common.Contracts;

namespace GarmeVan.Modules.Contracts.Users
{
    /// <summary>
    /// Provides access to the users.
    /// </summary>
    [RPC("garmeVan.users")]
    public interface IUsers
    {
        [RPC(CacheType = CacheType.Never)]
        IUser[] All { get; }

        [RPC(CacheType = CacheType.Never)]
        IUser[] LoggedInUsers { get; }

        [RPC(CacheType = CacheType.Never)]
        void LogoutAllUsers();

        /// <summary>
        /// Finds a user by its name.
        /// </summary>
        /// <param name="userName">The name.</param>
        /// <returns>
        /// The user or <see langword="null"/> if there's no user with the specified name.
        /// </returns>
        [RPC(CacheType = CacheType.Never)]
        IUser FindUserByName(string userName);

        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <param name="userName">The name.</param>
        /// <param name="password">The password.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <returns>The user.</returns>
        /// <exception cref="System.ArgumentException">Invalid user name.</exception>
        [RPC(CacheType = CacheType.Never)]
        IUser CreateUser(string userName, string password = null, DerivedKeyInfo encryptedPassword = null);

        [RPC(CacheType = CacheType.Never)]
        bool CanStartApplication(string applicationName);

        [RPC(CacheType = CacheType.Never)]
        bool CanNavigateToUrl(string url);

        [RPC(CacheType = CacheType.Never)]
        bool CanNavigateToUnfilteredUrl();
    }
}
