/*
 * Keeps a lock-guarded list of users and answers permission questions from the rights of whoever
 * is currently logged in. CreateUser registers each new user with the message handler before
 * storing it. Every read returns an array snapshot taken under the lock, so callers can iterate it
 * after the lock is released. A check passes when at least one logged-in user's rights allow it,
 * so with nobody logged in it fails, except for empty or about: URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeVan.Common.Contracts;
using JsonRPC;
using GarmeVan.Modules.Contracts.Users;

namespace GarmeVan.Modules.Users
{
    public class Users : IUsers
    {
        readonly IMessageHandler messageHandler;
        readonly object _Sync = new object();
        /// <summary>
        /// Guarded by _Sync; each member that reads or changes it takes that lock first.
        /// </summary>
        readonly List<IUser> _Users = new List<IUser>();

        public Users( IMessageHandler messageHandler )
        {
            this.messageHandler = messageHandler;
        }

        IUser[] IUsers.All
        {
            get
            {
                lock ( _Sync )
                {
                    return _Users.ToArray();
                }
            }
        }

        public IUser[] LoggedInUsers
        {
            get
            {
                lock ( _Sync )
                {
                    return _Users.Where(a => a.IsLoggedIn).ToArray();
                }
            }
        }

        public IUser CreateUser( string userName, string password, DerivedKeyInfo encryptedPassword )
        {
            lock ( _Sync )
            {
                // FindUserByName takes _Sync again, which the re-entrant lock allows for the
                // owning thread, so no other caller can add the same name between lookup and
                // insert. A duplicate such as "Admin" after "admin" returns the existing user
                // unchanged, ignoring the given password.
                var user = FindUserByName( userName );
                if ( user != null )
                {
                    return user;
                }

                user = new User( messageHandler, userName, password, encryptedPassword );
                messageHandler.RegisterInstance( user );

                _Users.Add( user );

                return user;
            }
        }

        public IUser FindUserByName( string userName )
        {
            lock ( _Sync )
            {
                return _Users.FirstOrDefault( a => a.Name.Equals( userName, StringComparison.InvariantCultureIgnoreCase ) );
            }
        }

        public void LogoutAllUsers()
        {
            lock ( _Sync )
            {
                foreach ( var user in _Users.Where(a => a.IsLoggedIn) )
                {
                    user.Logout();
                }
            }
        }

        public bool CanStartApplication( string applicationName )
        {
            lock ( _Sync )
            {
                // LoggedInUsers re-enters the same lock and hands back a snapshot to test.
                return LoggedInUsers.Any(a => a.Rights.AllowedApplications.Any(appName => appName == applicationName));
            }
        }

        public bool CanNavigateToUrl( string url )
        {
            if ( string.IsNullOrEmpty( url ) || url.StartsWith( "about:" ) )
            {
                return true;
            }

            // make sure it is a valid URL, so that we can filter it

            Uri uri;

            try
            {
                uri = new Uri( url );
            }
            catch
            {
                // A string the Uri constructor rejects, such as a relative "page.html", cannot be
                // matched against filters, so it passes only if some logged-in user may browse
                // unfiltered URLs.
                return CanNavigateToUnfilteredUrl();
            }

            lock ( _Sync )
            {
                return LoggedInUsers.Any(a => a.Rights.AllowedUrlFilters.Any(urlFilter => urlFilter.IsMatching( uri )));
            }
        }

        public bool CanNavigateToUnfilteredUrl()
        {
            lock ( _Sync )
            {
                return LoggedInUsers.Any(a => a.Rights.AllowUnfilteredUrls);
            }
        }
    }
}
