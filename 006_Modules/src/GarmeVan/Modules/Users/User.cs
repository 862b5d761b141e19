using System;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Users;
using JsonRPC;
using GarmeVan.Modules.Contracts;

namespace GarmeVan.Modules.Users
{
    /// <summary>
    /// Represents a GarmeVan user.
    /// </summary>
    public class User : IUser, IRPCInstance
    {
        private readonly object _lockObj = new object();
        private readonly IMessageHandler _messageHandler;
        private readonly string _userName;
        private readonly string _password;
        private readonly DerivedKeyInfo _encryptedPassword;
        private bool _isLoggedIn;

        private readonly IUserRights _rights;

        public User(IMessageHandler messageHandler, string userName, string password, DerivedKeyInfo encryptedPassword)
        {
            _messageHandler = messageHandler;
            _userName = userName;
            _password = password;
            _encryptedPassword = encryptedPassword;

            _rights = new UserRights();
            messageHandler.RegisterInstance(Rights);
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        public string Name
        {
            get
            {
                return _userName;
            }
        }

        /// <summary>
        /// Gets the password of the user.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
        }

        /// <summary>
        /// Gets the password of the user in encrypted format.
        /// </summary>
        public DerivedKeyInfo EncryptedPassword
        {
            get
            {
                return _encryptedPassword;
            }
        }

        /// <summary>
        /// Gets a bool indicating whether the user is currently logged in.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return _isLoggedIn;
            }
            private set
            {
                _isLoggedIn = value;
            }
        }
        /// <summary>
        /// Gets the rights for the user.
        /// </summary>
        public IUserRights Rights
        {
            get
            {
                return _rights;
            }
        }

        /// <summary>
        /// Occurs when the user has logged in.
        /// </summary>
        public event UserLoggedInEventHandler LoggedIn;

        /// <summary>
        /// Occurs when the user has logged out.
        /// </summary>
        public event UserLoggedOutEventHandler LoggedOut;

        /// <summary>
        /// Logs in the user.
        /// </summary>
        public void Login()
        {
            lock (_lockObj)
            {
                if (IsLoggedIn)
                {
                    return;
                }

                IsLoggedIn = true;

                LoggedIn?.Invoke(this);
            }
        }

        /// <summary>
        /// Logs out the user.
        /// </summary>
        public void Logout()
        {
            lock (_lockObj)
            {
                if (!IsLoggedIn)
                {
                    return;
                }

                IsLoggedIn = false;

                LoggedOut?.Invoke(this);
            }
        }

        /// <summary>
        /// Tries to log in the user with the specified password.
        /// </summary>
        /// <param name="password">The user's password.</param>
        /// <returns>true if the login was successful, otherwise false.</returns>
        public bool TryLogin(string password)
        {
            lock (_lockObj)
            {
                if (IsLoggedIn)
                {
                    return true;
                }

                if (password != _password)
                {
                    return false;
                }

                Login();
                return true;
            }
        }

        /// <summary>
        /// Tries to log in the user with the specified encrypted password.
        /// </summary>
        /// <param name="password">The user's encrypted password.</param>
        /// <returns>true if the login was successful, otherwise false.</returns>
        public bool TryLoginEncrypted(DerivedKeyInfo password)
        {
            lock (_lockObj)
            {
                if (IsLoggedIn)
                {
                    return true;
                }

                if (EncryptedPassword == null)
                {
                    return false;
                }

                if (!EncryptedPassword.Equals(password))
                {
                    return false;
                }

                Login();
                return true;
            }
        }
    }
}
