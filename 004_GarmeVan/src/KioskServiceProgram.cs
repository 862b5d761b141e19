/*
 * Hosts the kiosk service process. Main loads neighbouring assemblies, sets up NLog, logs the
 * process id and assembly version, builds a Service and hands it to the base Run, then disposes
 * the service and flushes logs. When run from a console, ConsoleMain starts the service, echoes
 * its "Service" log entries and stops on Ctrl+C.
 */
using NLog;
using NLog.Config;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module;
using GarmeVan.Common.Services;
using GarmeVan.Service;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

sealed class KioskServiceProgram : ServiceProgramBase<Service>
{
	private static readonly Logger s_Logger = LogManager.GetLogger("Service");

	public KioskServiceProgram(Service service)
		: base(service)
	{
	}

	private static int Main(string[] args)
	{
		Service service = null;
		// Runs outside the try, so a failure here is not logged or turned into -1 by the handler
		// below.
		AssemblyHelper.LoadAssembliesFromSameFolder();
		try
		{
			NLogConfiguration.Initialize();
			s_Logger.Info("(Process:{0}) GarmeVan.Service {1}", Process.GetCurrentProcess().Id, typeof(KioskServiceProgram).Assembly.GetName().Version);
			service = new Service();
			try
			{
				s_Logger.Info("GarmeVan.Service.Program is executed as service...");
				return new KioskServiceProgram(service).Run(args);
			}
			finally
			{
				// Disposes the service whether Run returns or throws; a throw still reaches the
				// outer catch and returns -1.
				service?.Dispose();
			}
		}
		catch (Exception ex)
		{
			s_Logger.Error(ex, "{0}", ex.ToString());
			return -1;
		}
		finally
		{
			// Waits at most five seconds for pending log entries to be written.
			LogManager.Flush(TimeSpan.FromSeconds(5.0));
		}
	}

	protected override int ConsoleMain(string[] args)
	{
		try
		{
			SystemEventsWatcher.Start();
			ManualResetEventSlim cancel = new ManualResetEventSlim();
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs eventArgs)
			{
				// Cancelling the default Ctrl+C termination lets the wait below end normally, so
				// Stop and SystemEventsWatcher.Stop still run.
				eventArgs.Cancel = true;
				cancel.Set();
			};
			service.Logger.LogGenerated += OnLogGenerated;
			service.Start(args);
			cancel.Wait();
			service.Stop();
			SystemEventsWatcher.Stop();
		}
		catch (Exception ex)
		{
			s_Logger.Error(ex, "{0}", ex.ToString());
			Console.Error.WriteLine(ex.ToString());
			return 1;
		}
		return 0;
	}

	private static void OnLogGenerated(LogEntry logEntry)
	{
		if (logEntry.Facility == "Service")
		{
			Console.WriteLine("{0} [{1}] {2}: {3}", logEntry.TimeUTC.ToLocalTime().ToString(CultureInfo.InvariantCulture), logEntry.Level, logEntry.Facility, logEntry.Text);
		}
	}
}
