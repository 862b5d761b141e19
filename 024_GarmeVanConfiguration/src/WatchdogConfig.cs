/*
 * Groups the settings for a watched process into eight nested sections, each behind a plain
 * get/set property. The constructor gives every section a fresh default instance, so code reading
 * a new WatchdogConfig can reach nested values without null checks.
 */
namespace GarmeVan.Configuration
{
	public class WatchdogConfig
	{
		private ChildProcessConfig childProcesses;

		private ExitBehaviorConfig exitBehavior;

		private IndirectlyLaunchedProgramsConfig indirectlyLaunchedPrograms;

		private MemoryWatcherConfig memoryWatcher;

		private PingBehaviorConfig pingBehavior;

		private ProcessConfig process;

		private RunAsConfig runAs;

		private WatchdogProcessWindowConfig window;

		public ChildProcessConfig ChildProcesses
		{
			get
			{
				return childProcesses;
			}
			set
			{
				childProcesses = value;
			}
		}

		public ExitBehaviorConfig ExitBehavior
		{
			get
			{
				return exitBehavior;
			}
			set
			{
				exitBehavior = value;
			}
		}

		public IndirectlyLaunchedProgramsConfig IndirectlyLaunchedPrograms
		{
			get
			{
				return indirectlyLaunchedPrograms;
			}
			set
			{
				indirectlyLaunchedPrograms = value;
			}
		}

		public MemoryWatcherConfig MemoryWatcher
		{
			get
			{
				return memoryWatcher;
			}
			set
			{
				memoryWatcher = value;
			}
		}

		public PingBehaviorConfig PingBehavior
		{
			get
			{
				return pingBehavior;
			}
			set
			{
				pingBehavior = value;
			}
		}

		public ProcessConfig Process
		{
			get
			{
				return process;
			}
			set
			{
				process = value;
			}
		}

		public RunAsConfig RunAs
		{
			get
			{
				return runAs;
			}
			set
			{
				runAs = value;
			}
		}

		public WatchdogProcessWindowConfig Window
		{
			get
			{
				return window;
			}
			set
			{
				window = value;
			}
		}

		/// <summary>
		/// Every section is assigned through its public setter. The setters still accept null, so
		/// code that later replaces a section with null removes the guarantee this constructor
		/// gives.
		/// </summary>
		public WatchdogConfig()
		{
			ExitBehavior = new ExitBehaviorConfig();
			IndirectlyLaunchedPrograms = new IndirectlyLaunchedProgramsConfig();
			MemoryWatcher = new MemoryWatcherConfig();
			PingBehavior = new PingBehaviorConfig();
			Process = new ProcessConfig();
			ChildProcesses = new ChildProcessConfig();
			RunAs = new RunAsConfig();
			Window = new WatchdogProcessWindowConfig();
		}
	}
}
