using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;

namespace GarmeVan.Modules.Contracts.Applications
{
	/// <summary>
	/// A factory interface to create an application (<see cref="IApplication"/>) instance.
	/// </summary>
	public interface IApplicationFactory
	{
		/// <summary>
		/// Returns the supported application kind for this factory.
		/// </summary>
		ApplicationKind Kind { get; }

		/// <summary>
		/// Creates a new application instance by the specified configuration.
		/// </summary>
		/// <param name="config">The config to create the application instance.</param>
		/// <param name="session">
		/// The session to run this application environment from.
		/// </param>
		IApplication Create(ApplicationConfig config, ISession session);
	}
}
