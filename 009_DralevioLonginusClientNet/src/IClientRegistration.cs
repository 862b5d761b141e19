namespace Dralevio.Longinus.Client.Net
{
    using System;

    using JetBrains.Annotations;

    /// <summary>Registration delegate.</summary>
    /// <param name="sender">The <see cref="IClientRegistration" /> sender instance.</param>
    /// <param name="changeType">Type of the change <see cref="e_RegistrationChange" />.</param>
    public delegate void RegistrationChangedDelegate([NotNull] IClientRegistration sender, e_RegistrationChange changeType);

    /// <summary>Interface of registration object.</summary>
    public interface IClientRegistration : IServerConnectionData 
    {
        event RegistrationChangedDelegate RegistrationChanged;

        [CanBeNull] byte[] SPuk { get; }

        /// <summary>Gets a value indicating whether the client is registered at a server.</summary>
        bool IsRegistered { get; }

        /// <summary>Gets the token for registration.</summary>
        [CanBeNull] byte[] RegistrationToken { get; }

        /// <summary>Gets the machines unique guid for registration.</summary>
        Guid? MachineGuid { get; }

        bool TrySetSPuk([NotNull] byte[] sPuk);

        void SetMasterPassword(string value);

        /// <summary>Gets the current server's registration object.</summary>
        [CanBeNull] ServerInfo GetRegistrationData();

        /// <summary>Removes the registration object.</summary>
        /// <returns><c>true</c> if registration data has been removed successfully, <c>false</c> otherwise.</returns>
        bool RemoveRegistrationData();

        /// <summary>Updates the registration object.</summary>
        /// <param name="data">New registration data, may be null if client is unregistered from server again.</param>
        /// <param name="justRegistered">Flag, whether this client has just been registered.</param>
        void UpdateRegistrationData([CanBeNull] ServerInfo data, bool justRegistered);
    }
}
