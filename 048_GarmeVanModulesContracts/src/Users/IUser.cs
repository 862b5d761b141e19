using JsonRPC;

using GarmeVan.Common.Contracts;

namespace GarmeVan.Modules.Contracts.Users
{
    /// <summary>
    /// A user.
    /// </summary>
    [RPC("garmeVan.users.user")]
    public interface IUser : IRPCInstance
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        /// <remarks>The user name is stored unencrypted, an would anyway be shared via the URL when switching pages.</remarks>
        [RPC(CacheType = CacheType.Constant)]
        string Name { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        /// <remarks>Read-only. Use <see cref="TryLogin"/> to authenticate the user.</remarks>
        string Password { get; }

        /// <summary>
        /// Gets the encrypted password.
        /// </summary>
        /// <value>The encrypted password.</value>
        /// <remarks>Read-only. Use <see cref="TryLoginEncrypted"/> to authenticate the user.</remarks>
        DerivedKeyInfo EncryptedPassword { get; }

        /// <summary>
        /// Gets a value indicating whether the user is logged in.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        bool IsLoggedIn { get; }

        /// <summary>
        /// Gets the rights.
        /// </summary>
        /// <value>The rights.</value>
        [RPC(CacheType = CacheType.Never)]
        IUserRights Rights { get; }

        /// <summary>
        /// Forces a user into a logged in state.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The user is logged in.</exception>
        [RPC(CacheType = CacheType.Never)]
        void Login();

        /// <summary>
        /// Forces a user into a logged out state.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        void Logout();

        /// <summary>
        /// Attempts to log in a user by authenticating it using its password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <remarks>This is the unencrypted login method, which should only be used in cases where the password isn't available in encrypted form (e.g. because it has been changed programatically or by a script).</remarks>
        [RPC(CacheType = CacheType.Never)]
        bool TryLogin(string password);

        /// <summary>
        /// Attempts to log in a user by authenticating it using its password.
        /// </summary>
        /// <param name="password">The password.</param>
        [RPC(CacheType = CacheType.Never)]
        bool TryLoginEncrypted(DerivedKeyInfo password);

        /// <summary>
        /// Occurs when a user is logged in.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        event UserLoggedInEventHandler LoggedIn;

        /// <summary>
        /// Occurs when a user is logged out.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        event UserLoggedOutEventHandler LoggedOut;
    }

    public delegate void UserLoggedInEventHandler(IUser user);

    public delegate void UserLoggedOutEventHandler(IUser user);
}
