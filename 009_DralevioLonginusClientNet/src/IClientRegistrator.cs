/*
 * Contract for registering this client at a server from RegistrationData, optionally even when
 * already registered, and for unregistering it with a user login.
 */
namespace Dralevio.Longinus.Client.Net
{
    using System.Threading.Tasks;

    using JetBrains.Annotations;

    using GarmeVan.Remote.Primitives.AutoRegistration;

    public interface IClientRegistrator 
    {
        /// <summary>Registers this client.</summary>
        [NotNull]
        Task Register([NotNull] RegistrationData data, bool forceIfRegistered);

        /// <summary>Unregisters this client.</summary>
        [NotNull]
        Task Unregister([NotNull] UserLoginData userLogin);
    }
}
