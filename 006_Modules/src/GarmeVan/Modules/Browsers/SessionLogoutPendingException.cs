/*
 * Builds exceptions reporting that a named session still has a logout pending, either from a
 * session object or from its name alone.
 */
using System;
namespace GarmeVan.Modules.Browsers
{
    using System.Diagnostics.CodeAnalysis;

    using GarmeVan.Modules.Contracts.Sessions;

    public partial class SessionLogoutPendingException : Exception
    {
        public SessionLogoutPendingException(string message) : base(message)
        {
        }

        #region Methods

        public static SessionLogoutPendingException FromSession(ISession session)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            return new SessionLogoutPendingException("Session " + session.Name + " has logout pending");
        }

        /// <summary>
        /// Takes the name as given, so a null name leaves an empty gap in the message instead of
        /// throwing.
        /// </summary>
        public static SessionLogoutPendingException FromSession(string sessionName) => new SessionLogoutPendingException("Session " + sessionName + " has logout pending");

        #endregion
    }
}
