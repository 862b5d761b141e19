using Newtonsoft.Json.Linq;

using GarmeVan.Configuration;

using JsonRPC;

using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Applications
{
	/// <summary>
	/// A callback function for when an application should exit.
	/// </summary>
	/// <param name="application">The application that should exit.</param>
	public delegate void ApplicationShouldExitEventHandler(IApplication application);

	/// <summary>
	/// A callback function for when an application exited the process.
	/// </summary>
	/// <param name="application">The application that exited the process.</param>
	/// <param name="exitCode">The exit code of the process.</param>
	/// <param name="willRestart">Whether the application will restart.</param>
	public delegate void ApplicationExitedEventHandler(IApplication application, int exitCode, bool willRestart);

	/// <summary>
	/// A callback function for when an application started the process.
	/// </summary>
	/// <param name="application">The application that started the process.</param>
	/// <param name="isFirstStart">Whether this was the first start.</param>
	/// <param name="processId">The started process identifier.</param>
	public delegate void ApplicationStartedEventHandler(IApplication application, bool isFirstStart, uint processId);


	/// <summary>
	/// An interface to access application data and to create application objects (<see cref="IApplication"/>).
	/// With this object client code may create such objects with <see cref="CreateProcessApplication(CreateProcessStartParameters, string, ApplicationConfig)"/>
	/// (see <see cref="ICreateProcessStartParameters"/> for the parameters that are needed) or
	/// with <see cref="CreateElectronApplication(CreateElectronStartParameters, string, ApplicationConfig)"/>
	/// (with <see cref="CreateElectronStartParameters"/> for the parameters that are needed). Other
	/// ways are:
	/// <c>LaunchUnmanagedExecutable</c> which only starts a process but does not attach it to an application,
	/// <c>CreateApplicationByName</c> creates an <see cref="IApplication"/> object
	/// according to an application configured in <c>GarmeVan.xml</c> configuration and
	/// <c>CreateApplicationByConfig</c> creates an <see cref="IApplication"/> like
	/// the one before but additionally allows to specify a similar <see cref="ApplicationConfig"/>
	/// configuration in code.
	/// Furthermore you can get applications and their env. relationship by process id
	/// (<see cref="GetApplicationAndRelationshipByProcessId(uint)"/>).
	/// All applications can be listed by reading the <see cref="All"/> property.
	///
	/// Before using any functionality from this interface, client code must
	/// initialize it either with <see cref="IApplications.Initialize(ApplicationConfig[])"/>
	/// or <see cref="IApplications.InitializeSync(ApplicationConfig[])"/>. It is up to
	/// the module activator to do that.
	/// </summary>
	[RPC("garmeVan.applications")]
	public interface IApplications : IDelayedInitializable<ApplicationConfig[]>
	{
		/// <summary>
		/// Returns all application objects.
		/// </summary>
		[RPC]
		IApplication[] All { get; }
		
		/// <summary>
		/// Returns the currently active application object.
		/// </summary>
		[RPC]
		IApplication Current { get; }

		/// <summary>
		/// Creates an application object, that represents an existing application object
		/// configured in configuration file with the specified application name.
		/// </summary>
		/// <param name="appName">The application name as configured in configuration file.</param>
		/// <param name="session">The session where the application will run.</param>
		[RPC]
		IApplication CreateApplicationByName(string appName, string session = null);
		
		/// <summary>
		/// Creates an application object (<see cref="IApplication"/> that represents the application specified
		/// by the specified configuration.
		/// </summary>
		/// <param name="config">The application configuration as it would be configured in configuration file.</param>
		/// <param name="session">The session where the application will run.</param>
		[RPC]
		IApplication CreateApplicationByConfig(ApplicationConfig config, string session = null);

		/// <summary>
		/// Gets the application configuration object defined in configuration by the application
		/// name.
		/// </summary>
		/// <param name="appName">The application name as configured in configuration file.</param>
		[RPC]
		ApplicationConfig GetApplicationConfigByName(string appName);
		
		/// <summary>
		/// Gets the application object (<see cref="IApplication"/>) by the specified process
		/// identifier. If no application was found with that process identifier, <see langword="null"/>
		/// is returned.
		/// </summary>
		[RPC]
		IApplication GetApplicationByProcessId(uint processId);

		/// <summary>
		/// Gets the application object (<see cref="ApplicationAndRelationship.Application"/>) and
		/// env relationship (<see cref="ApplicationAndRelationship.Relationship"/>) by the specified
		/// process identifier. If no application was found with that process identifier, <see langword="null"/>
		/// is returned.
		/// </summary>
		[RPC]
		ApplicationAndRelationship GetApplicationAndRelationshipByProcessId(uint processId);

		/// <summary>
		/// Gets the application object (<see cref="IApplication"/>) by the specified application name.
		/// If no application was found with that name, <see langword="null"/> is returned.
		/// </summary>
		/// <param name="appName">The application name as configured in configuration file.</param>
		[RPC]
		IApplication GetApplicationByName(string appName);

		/// <summary>
		/// Fires when one application should exit. If this event has no consumer, GarmeVan
		/// will create an empty environment.
		/// </summary>
		[RPC]
		event ApplicationShouldExitEventHandler ShouldExit;

		/// <summary>
		/// Fires when the process of an application exited.
		/// </summary>
		[RPC]
		event ApplicationExitedEventHandler Exited;

		/// <summary>
		/// Fires when the process of an application started.
		/// </summary>
		[RPC]
		event ApplicationStartedEventHandler Started;


		/// <summary>
		/// Launches an unmanaged executable synchronously but does no longer attach it to
		/// GarmeVan application.
		/// </summary>
		[RPC]
		void LaunchUnmanagedExecutable(UnmanagedProcessConfig config);

		/// <summary>
		/// Creates a new application of kind <see cref="ApplicationKind.ProcessRuntime"/>
		/// by the specified start parameters.
		/// </summary>
		/// <param name="startParameters">
		/// The start parameters describe the application kind, basic and startup configuration.
		/// </param>
		/// <param name="session">
		/// The session where the application will run.
		/// </param>
		/// <param name="additionalApplicationConfig">
		/// Configuration that extends the basic configuration defined in <paramref name="startParameters"/>.
		/// </param>
		/// <returns>The created application.</returns>
		[RPC]
		IApplication CreateProcessApplication(CreateProcessStartParameters startParameters, string session = "DefaultSession", ApplicationConfig additionalApplicationConfig = null);

		/// <summary>
		/// Creates a new application of kind <see cref="ApplicationKind.Electron"/>
		/// by the specified start parameters.
		/// </summary>
		/// <param name="startParameters">
		/// The start parameters describe the application kind, basic and startup configuration.
		/// </param>
		/// <param name="session">
		/// The session where the application will run.
		/// </param>
		/// <param name="additionalApplicationConfig">
		/// Configuration that extends the basic configuration defined in <paramref name="startParameters"/>.
		/// </param>
		/// <returns>The created application.</returns>
		IApplication CreateElectronApplication(CreateElectronStartParameters startParameters, string session = "DefaultSession", ApplicationConfig additionalApplicationConfig = null);

		/// <summary>
		/// Generates an application name by the specified configuration.
		/// </summary>
		/// <param name="appPrefix">
		/// The app prefix is the base for the generated result.
		/// If this is <c>null</c>, <see cref="ApplicationConfig.Name"/> is used instead.
		/// </param>
		[RPC]
		string GenerateApplicationNameForConfig(ApplicationConfig config, string appPrefix = null);


		/// <summary>
		/// Prepares the system for UWP applications. This includes prelaunching the built-in
		/// UWP runtime (here: launching empty Microsoft Edge process). This speeds up all
		/// UWP launches, but keeps an Microsoft Edge app with 100 MB running in the very background
		/// which is no longer visible in the UI.
		/// </summary>
		[RPC]
		Task PrepareUWPSupportAsync();
	}

	public interface ICreateProcessStartParameters
	{
		string Name { get; set; }
		bool AutoStart { get; set; }
		bool AllowNewInstance { get; set; }
	}
}
