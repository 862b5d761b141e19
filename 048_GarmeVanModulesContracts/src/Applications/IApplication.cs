using Newtonsoft.Json.Linq;

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Watchdog;

using JsonRPC;
using Vanara.PInvoke;

using System;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Sessions;

namespace GarmeVan.Modules.Contracts.Applications
{
	/// <summary>
	/// An interface that describes and handles a running application. This object
	/// allows to start and exit the application, reading the application properties
	/// like app name, process identifier, windows and handling hang recovery, starting
	/// or exiting.<br/>
	///
	/// Instances of this interface can be obtained by
	/// <see cref="IApplications.CreateApplicationByName(string, string)"/>,
	/// <see cref="IApplications.GetApplicationByName(string)"/> for reading an
	/// application that was declared in configuration file, or
	/// <see cref="IApplications.CreateApplicationByConfig(ApplicationConfig, string)"/> to
	/// allow creating an application with any configuration in code, like Administration
	/// does it. For all other applications that are only launched (for example browser VMs),
	/// this interface can not be used.
	/// </summary>
	[RPC("garmeVan.application")]
	public interface IApplication : JsonRPC.IRPCLifeTimeAwareInstance, IDisposable
	{
		/// <summary>
		/// The current handling session object.
		/// </summary>
		[RPC]
		ISession Session { get; }

		/// <summary>
		/// The unique name of the application. This can be a configured name or
		/// a name that GarmeVan generates for applications that have no name configured.
		/// </summary>
		[RPC]
		string Name { get; }

		/// <summary>
		/// The informative application name. This property is platform specific and highly
		/// kind related.
		/// </summary>
		[RPC(CacheType = CacheType.Static)]
		string InformativeName { get; }

		/// <summary>
		/// The process identifier of the running application. When the application is not running,
		/// zero is returned.
		/// </summary>
		[RPC]
		uint ProcessId { get; }

		/// <summary>
		/// The application configuration that was passed when the application was created from
		/// <see cref="IApplications"/> class.
		/// </summary>
		[RPC]
		ApplicationConfig Config { get; }

		/// <summary>
		/// Returns whether the application is running.
		/// </summary>
		[RPC]
		bool IsRunning { get; }

		/// <summary>
		/// Returns the main window for this application instance.
		/// </summary>
		[RPC]
		IWindow MainWindow { get; }

		/// <summary>
		/// Returns all windows for this application instance.
		/// </summary>
		[RPC]
		IWindow[] Windows { get; }
		
		/// <summary>
		/// Gets the main window of the application that is shown to the end-user.
		/// This gets cached from first time where this method is called.
		/// </summary>
		[RPC]
		Task<IWindow> GetMainWindowAsync();

		/// <summary>
		/// Gets windows of the application. Windows are discovered by the process id.
		/// </summary>
		[RPC]
		Task<IWindow[]> GetWindowsAsync();


		/// <summary>
		/// Fires when the application should exit regularly. If this event has no consumer, GarmeVan
		/// will create an empty environment.
		/// </summary>
		[RPC]
		event ApplicationShouldExitEventHandler ShouldExit;

		/// <summary>
		/// Fires when the process of the application exited.
		/// </summary>
		[RPC]
		event ApplicationExitedEventHandler Exited;

		/// <summary>
		/// Fires when the process of the application started.
		/// </summary>
		[RPC]
		event ApplicationStartedEventHandler Started;


		/// <summary>
		/// Starts the application.
		/// </summary>
		[RPC]
		void Start();

		/// <summary>
		/// Starts the application and returns an awaitable <see cref="Task"/>. This
		/// task resolves when the application is launched.
		/// </summary>
		/// <returns></returns>
		[RPC]
		Task StartAsync();

		
		/// <summary>
		/// Exits the running process and does no longer restart.
		/// </summary>
		[RPC]
		void Exit();

		/// <summary>
		/// Exits the running process and does no longer restart and returns an awaitable <see cref="Task"/>.
		/// </summary>
		[RPC]
		Task ExitAsync();

		/// <summary>
		/// Gets the watchdog process relationship related to this application.
		/// </summary>
		WatchdogProcessRelationship GetProcessRelationship(uint processId);
	}
}
