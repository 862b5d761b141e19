using DryIoc;
using JsonRPC;
using JsonRPC.Statistics;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Magnifier;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Accessibility;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.ObjectModelAccess;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.VirtualKeyboard;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Windows.WindowHandler;
using GarmeVan.WPF;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using IContainer = DryIoc.IContainer;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Modules.Debug
{
	public class DebugWindow : DpiAwareWindow, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private readonly string[] ignoredLogFacilities = new string[1] { StringResolver.GetString(-1889612788) };

		private readonly object gatheredLogEntriesLock = new object();

		private readonly Dictionary<ScrollViewer, bool> lastOffsetWasBottom = new Dictionary<ScrollViewer, bool>();

		private readonly GarmeVanConfig config;

		private readonly IContainer container;

		private readonly IDebug debug;

		private readonly IDevTools devTools;

		private readonly IEnvironment environment;

		private readonly ILogger localLogger;

		private readonly IAreas areas;

		private readonly IGarmeVanServiceLogger logger;

		private readonly IRuntime runtime;

		private IObjectModelAccess objectModelAccess;

		private ITaskbar taskBar;

		private IVirtualKeyboard virtualKeyboard;

		private readonly TopMostDevTools topMostDevTools;

		private readonly IWindows windows;

		private readonly IAccessibility accessibility;

		private readonly ObservableCollection<DevToolCapableUnitViewModel> devToolCapableUnits = new ObservableCollection<DevToolCapableUnitViewModel>();

		private readonly ObservableCollection<RPCTrafficEntryViewModel> rpcTrafficEntries = new ObservableCollection<RPCTrafficEntryViewModel>();

		private LogViewerViewModel logViewerViewModel;

		private readonly ICollectionView sortedDevToolCapableUnits;

		private bool gatherRPCTraffic;

		internal MenuItem LogLevelsMenu;

		internal MenuItem LogLevel0MenuItem;

		internal MenuItem LogLevel10MenuItem;

		internal MenuItem LogLevel20MenuItem;

		internal MenuItem LogLevel30MenuItem;

		internal MenuItem LogLevel40MenuItem;

		internal MenuItem LogLevel50MenuItem;

		internal MenuItem FacilitiesMenu;

		internal MenuItem UnknownFacilitiesMenuItem;

		internal MenuItem LogTypesMenu;

		private bool _contentLoaded;

		private List<LogEntry> gatheredLogEntries = new List<LogEntry>();

		public LogViewerViewModel LogViewerViewModel
		{
			get
			{
				return logViewerViewModel;
			}
			private set
			{
				logViewerViewModel = value;
			}
		}

		public ObservableCollection<DevToolCapableUnitViewModel> DevToolCapableUnits => devToolCapableUnits;

		public ICollectionView SortedDevToolCapableUnits => sortedDevToolCapableUnits;

		public ObservableCollection<RPCTrafficEntryViewModel> GatheredRPCTraffic => rpcTrafficEntries;

		public bool ShowTaskBar
		{
			get
			{
				if (taskBar == null)
				{
					return false;
				}
				return taskBar.IsVisible;
			}
			set
			{
				taskBar.IsVisible = value;
				OnPropertyChanged(StringResolver.GetString(-1889612635));
			}
		}

		public bool ShowVirtualKeyboard
		{
			get
			{
				if (virtualKeyboard == null)
				{
					return false;
				}
				return virtualKeyboard.Enabled;
			}
			set
			{
				virtualKeyboard.Enabled = value;
				if (value)
				{
					virtualKeyboard.Expand(false, true);
				}
				OnPropertyChanged(StringResolver.GetString(-1889612617));
			}
		}

		public bool ShowDebugDevTools
		{
			get
			{
				return debug.IsDebugDevToolsWindowVisible;
			}
			set
			{
				debug.IsDebugDevToolsWindowVisible = value;
				OnPropertyChanged(StringResolver.GetString(-1889612647));
			}
		}

		public bool ShowAccessibilityTools
		{
			get
			{
				return accessibility.IsAccessibilityButtonVisible;
			}
			set
			{
				accessibility.IsAccessibilityButtonVisible = value;
				OnPropertyChanged(StringResolver.GetString(-1889612736));
			}
		}

		public bool ShowMagnifier
		{
			get
			{
				return accessibility.Magnification.Enabled;
			}
			set
			{
				accessibility.Magnification.Enabled = value;
				OnPropertyChanged(StringResolver.GetString(-1889612684));
			}
		}

		public bool EnableScreenReader
		{
			get
			{
				return accessibility.ScreenReader.Enabled;
			}
			set
			{
				accessibility.ScreenReader.ChangeEnabledStateAsync(value);
			}
		}

		public AssetsHtmlPageEntry[] AssetsHtmlPages
		{
			get
			{
				List<AssetsHtmlPageEntry> list = new List<AssetsHtmlPageEntry>();
				foreach (string folder in Directory.EnumerateDirectories(environment.Expand(StringResolver.GetString(-1889612575))))
				{
					string indexFile = Directory.EnumerateFiles(folder, StringResolver.GetString(-1889612606)).FirstOrDefault();
					if (!string.IsNullOrEmpty(indexFile))
					{
						list.Add(new AssetsHtmlPageEntry(container, folder, indexFile, config.System.Browser.Engine));
					}
				}
				return list.ToArray();
			}
		}

		public bool GatherRPCTraffic
		{
			get
			{
				return gatherRPCTraffic;
			}
			set
			{
				if (gatherRPCTraffic != value)
				{
					gatherRPCTraffic = value;
					MessageServer messageServer = container.Resolve<MessageServer>(StringResolver.GetString(-1889612764));
					if (!gatherRPCTraffic)
					{
						messageServer.Statistics = null;
						return;
					}
					GatheredRPCTraffic.Clear();
					JsonRPC.Statistics.IStatistics statistics = messageServer.Statistics;
					if (statistics == null)
					{
						statistics = new JsonRPC.Statistics.Statistics();
					}
					messageServer.Statistics = statistics;
					CollectRPCTraffic();
				}
			}
		}

		private async Task CollectRPCTraffic()
		{
			MessageServer messageServer = container.Resolve<MessageServer>(StringResolver.GetString(-1889612764));
			while (gatherRPCTraffic)
			{
				await Task.Delay(TimeSpan.FromSeconds(1.0));
				Entry[] entries = messageServer.Statistics?.Collect();
				if (entries == null)
				{
					break;
				}
				foreach (Entry entry in entries)
				{
					RPCTrafficEntryViewModel item = new RPCTrafficEntryViewModel(entry);
					GatheredRPCTraffic.Add(item);
				}
			}
		}

		public Visibility AdvancedOptionsVisibility
		{
			get
			{
				if (!config.Debug.ShowAdvancedOptionsInDebugWindow)
				{
					if (!runtime.IsBeta)
					{
						return Visibility.Collapsed;
					}
					return Visibility.Visible;
				}
				return Visibility.Visible;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public DebugWindow(IContainer container, IDebug debug, IGarmeVanServiceLogger logger, ILogger localLogger, IAccessibility accessibility, IDevTools devTools, IRuntime runtime, IEnvironment environment, IWindows windows, IAreas areas, GarmeVanConfig config)
		{
			lock (GlobalWpfLock.SyncRoot)
			{
				InitializeComponent();
			}
			this.areas = areas;
			this.container = container;
			this.debug = debug;
			this.logger = logger;
			this.localLogger = localLogger;
			this.devTools = devTools;
			this.environment = environment;
			this.runtime = runtime;
			this.windows = windows;
			this.accessibility = accessibility;
			this.config = config;
			topMostDevTools = new TopMostDevTools(windows);
			sortedDevToolCapableUnits = CollectionViewSource.GetDefaultView(DevToolCapableUnits);
			SortedDevToolCapableUnits.SortDescriptions.Add(new SortDescription(StringResolver.GetString(-1889612776), ListSortDirection.Ascending));
			LateFormInitialize();
			InitializeLogViewer();
			InitializeDevToolCapableUnits();
			if (!runtime.IsStarted)
			{
				runtime.Started += InitializeGarmeVanComponents;
			}
			else
			{
				InitializeGarmeVanComponents();
			}
			base.DataContext = this;
			debug.DebugWindowVisibilityChanged += OnDebugWindowVisibilityChanged;
			debug.DebugDevToolsWindowVisibilityChanged += OnDebugDevToolsWindowVisibilityChanged;
			accessibility.IsAccessibilityButtonVisibleChanged += OnIsAccessibilityButtonVisibleChanged;
			accessibility.Magnification.EnabledChanged += OnMagnifierEnabledChanged;
			accessibility.ScreenReader.EnabledChanged += OnScreenReaderEnabledChanged;
		}

		private void OnScreenReaderEnabledChanged(bool enabled)
		{
			OnPropertyChanged(StringResolver.GetString(-1889612781));
		}

		private void OnMagnifierEnabledChanged(bool enabled)
		{
			OnPropertyChanged(StringResolver.GetString(-1889612684));
		}

		private void OnIsAccessibilityButtonVisibleChanged(bool isVisible)
		{
			OnPropertyChanged(StringResolver.GetString(-1889612736));
		}

		private void OnDebugDevToolsWindowVisibilityChanged(bool isOpen)
		{
			OnPropertyChanged(StringResolver.GetString(-1889612647));
		}

		private void OnDebugWindowVisibilityChanged(bool isOpen)
		{
			base.Dispatcher.InvokeAsync(OnDebugWindowVisibilityChanged, DispatcherPriority.ApplicationIdle);
		}

		private void LateFormInitialize()
		{
			Rectangle bounds = (areas.PrimaryMonitor ?? areas.WorkArea ?? areas.Main).Bounds;
			base.DpiAwareLeft = bounds.Right - base.DpiAwareWidth - 100.0;
			base.DpiAwareTop = bounds.Height / 2.0;
		}

		private void InitializeLogViewer()
		{
			LogViewerViewModel = new LogViewerViewModel();
			LogViewerViewModel.AllowUnknownFacilities = UnknownFacilitiesMenuItem.IsChecked;
			foreach (MenuItem item in FacilitiesMenu.Items.OfType<MenuItem>().Where(IsNotUnknownFacilitiesMenuItem))
			{
				string facility = (string)item.Header;
				LogViewerViewModel.KnownFacilities.Add(facility);
				if (!item.IsChecked)
				{
					LogViewerViewModel.ForbiddenFacilities.Add(facility);
				}
			}
			foreach (MenuItem levelItem in LogLevelsMenu.Items.OfType<MenuItem>())
			{
				LogLevel level = (LogLevel)Enum.Parse(typeof(LogLevel), (string)levelItem.Header);
				if (!levelItem.IsChecked)
				{
					LogViewerViewModel.ForbiddenLogLevels.Add(level);
				}
			}
			foreach (MenuItem typeItem in LogTypesMenu.Items.OfType<MenuItem>())
			{
				LogType type = (LogType)Enum.Parse(typeof(LogType), (string)typeItem.Header);
				if (!typeItem.IsChecked)
				{
					LogViewerViewModel.ForbiddenLogTypes.Add(type);
				}
			}
			LogEntry[] entries = localLogger.CachedLogEntries.Where(IsNotIgnoredFacility).ToArray();
			int skipped = Math.Max(0, entries.Length - 500);
			if (skipped > 0)
			{
				entries = new LogEntry[1]
				{
					new LogEntry
					{
						Facility = StringResolver.GetString(-1889612589),
						Level = LogLevel.Information,
						Type = LogType.Runtime,
						TimeUTC = DateTime.UtcNow,
						Text = string.Format(StringResolver.GetString(-1889612483), skipped)
					}
				}.Concat(entries.Skip(skipped)).ToArray();
			}
			foreach (LogEntry entry in entries)
			{
				LogViewerViewModel.AddLogEntry(entry);
			}
			localLogger.CacheLogMessages = false;
			logger.LogGenerated += OnServiceLog;
		}

		private void InitializeDevToolCapableUnits()
		{
			devTools.UnitRegistered += OnDevToolCapableUnitRegistered;
			devTools.UnitUnregistered += OnDevToolCapableUnitUnregistered;
			foreach (IDevToolCapableUnit unit in devTools.Units)
			{
				OnDevToolCapableUnitRegistered(unit);
			}
		}

		private void InitializeGarmeVanComponents()
		{
			virtualKeyboard = container.Resolve<IVirtualKeyboard>();
			taskBar = container.Resolve<ITaskbar>();
			virtualKeyboard.EnabledChanged += delegate(bool enabled)
			{
				OnPropertyChanged(StringResolver.GetString(-1889612617));
			};
			taskBar.VisibilityChanged += OnTaskBarVisibilityChanged;
			OnPropertyChanged(string.Empty);
		}

		private void OnDevToolCapableUnitUnregistered(string id)
		{
			base.Dispatcher.InvokeAsync(delegate
			{
				DevToolCapableUnitViewModel item = DevToolCapableUnits.FirstOrDefault((DevToolCapableUnitViewModel unit) => unit.Id == id);
				if (item != null)
				{
					DevToolCapableUnits.Remove(item);
				}
			});
		}

		private void OnDevToolCapableUnitRegistered(IDevToolCapableUnit unit)
		{
			DevToolCapableUnitViewModel unitViewModel = new DevToolCapableUnitViewModel(unit);
			base.Dispatcher.InvokeAsync(delegate
			{
				DevToolCapableUnits.Add(unitViewModel);
			});
		}

		private void OnServiceLog(LogEntry entry)
		{
			if (ignoredLogFacilities.Contains(entry.Facility))
			{
				return;
			}
			lock (gatheredLogEntries)
			{
				gatheredLogEntries.Add(entry);
			}
			NotifyGatheredLogEntry();
		}

		private void NotifyGatheredLogEntry()
		{
			base.Dispatcher.InvokeAsync(TriggerLogEntryCollection, DispatcherPriority.ApplicationIdle);
		}

		private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			ScrollViewer scrollViewer = (ScrollViewer)sender;
			bool value;
			if (!lastOffsetWasBottom.TryGetValue(scrollViewer, out value))
			{
				value = true;
			}
			if (e.ExtentHeightChange == 0.0)
			{
				value = scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight;
				lastOffsetWasBottom[scrollViewer] = value;
			}
			if (value && e.ExtentHeightChange != 0.0)
			{
				scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight);
			}
		}

		private void OnFacilityChecked(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			string facility = (string)menuItem.Header;
			if (!menuItem.IsChecked)
			{
				LogViewerViewModel.ForbiddenFacilities.Add(facility);
			}
			else
			{
				LogViewerViewModel.ForbiddenFacilities.Remove(facility);
			}
		}

		private void OnLogLevelChecked(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			LogLevel level = (LogLevel)Enum.Parse(typeof(LogLevel), (string)menuItem.Header);
			if (!menuItem.IsChecked)
			{
				LogViewerViewModel.ForbiddenLogLevels.Add(level);
			}
			else
			{
				LogViewerViewModel.ForbiddenLogLevels.Remove(level);
			}
		}

		private void OnLogTypeChecked(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			LogType type = (LogType)Enum.Parse(typeof(LogType), (string)menuItem.Header);
			if (!menuItem.IsChecked)
			{
				LogViewerViewModel.ForbiddenLogTypes.Add(type);
			}
			else
			{
				LogViewerViewModel.ForbiddenLogTypes.Remove(type);
			}
		}

		private void BringWindowToTop(object sender, RoutedEventArgs e)
		{
			IntPtr handle = new WindowInteropHelper(this).Handle;
			windows.FindByHandle(handle.ToInt64()).SetZOrderPreference(ZOrderPreference.Top);
			LogLevel0MenuItem.IsChecked = localLogger.MinLogLevel <= LogLevel.Trace;
			LogLevel10MenuItem.IsChecked = localLogger.MinLogLevel <= LogLevel.Debug;
			LogLevel20MenuItem.IsChecked = localLogger.MinLogLevel <= LogLevel.Information;
			LogLevel30MenuItem.IsChecked = localLogger.MinLogLevel <= LogLevel.Warning;
			LogLevel40MenuItem.IsChecked = localLogger.MinLogLevel <= LogLevel.Error;
			LogLevel50MenuItem.IsChecked = localLogger.MinLogLevel <= LogLevel.Critical;
		}

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnStartPageClicked(object sender, RoutedEventArgs e)
		{
			StartPage(StringResolver.GetString(-1889612520), false, StringResolver.GetString(-1889612420));
		}

		private void StartPage(string startPage, bool showInTaskListWithoutBrowserFrame = false, string title = null)
		{
			if (showInTaskListWithoutBrowserFrame)
			{
				if (startPage.StartsWith(StringResolver.GetString(-1889612865)))
				{
					startPage = startPage.Replace('\\', '/');
				}
				if (objectModelAccess == null)
				{
					objectModelAccess = container.Resolve<IObjectModelAccess>();
				}
				ObjectModelUrlFilter filter = new ObjectModelUrlFilter();
				filter.HasAccess = true;
				filter.Filter = new UrlFilter
				{
					Url = startPage
				};
				objectModelAccess.RemoveFilter(filter);
				objectModelAccess.AddFilter(filter);
			}
			IBrowsers browsers = container.Resolve<IBrowsers>();
			UiBrowserSettings uiBrowserSettings = new UiBrowserSettings();
			uiBrowserSettings.InitialUrl = startPage;
			uiBrowserSettings.Name = title;
			browsers.CreateUiBrowser(uiBrowserSettings);
		}

		private void OnServiceLogClicked(object sender, RoutedEventArgs e)
		{
			Process.Start(environment.Expand(StringResolver.GetString(-1889612472)));
		}

		private void OnRestartGarmeVanClicked(object sender, RoutedEventArgs e)
		{
			runtime.Reset();
		}

		private void OnExitGarmeVanClicked(object sender, RoutedEventArgs e)
		{
			runtime.Exit(new ExitSettings
			{
				Type = ExitType.Shutdown,
				Target = ExitTarget.All,
				Reason = StringResolver.GetString(-1889612380)
			});
		}

		private void OnWindowClosed(object sender, EventArgs e)
		{
			debug.DebugWindowVisibilityChanged -= OnDebugWindowVisibilityChanged;
			debug.DebugDevToolsWindowVisibilityChanged -= OnDebugDevToolsWindowVisibilityChanged;
			accessibility.IsAccessibilityButtonVisibleChanged -= OnIsAccessibilityButtonVisibleChanged;
			accessibility.Magnification.EnabledChanged -= OnMagnifierEnabledChanged;
			accessibility.ScreenReader.EnabledChanged -= OnScreenReaderEnabledChanged;
			logger.LogGenerated -= OnServiceLog;
			devTools.UnitRegistered -= OnDevToolCapableUnitRegistered;
			devTools.UnitUnregistered -= OnDevToolCapableUnitUnregistered;
			topMostDevTools.Dispose();
			debug.IsDebugWindowVisible = false;
		}

		private void OnRestartSKVersionClicked(object sender, RoutedEventArgs e)
		{
			runtime.Exit(new ExitSettings
			{
				Type = ExitType.Restart,
				Target = ExitTarget.Local,
				Reason = StringResolver.GetString(-1889612387)
			});
		}

		private void OnTestScreenReaderEN(object sender, RoutedEventArgs e)
		{
			accessibility.ScreenReader.Type = ScreenReaderType.GarmeVan;
			accessibility.ScreenReader.Enabled = true;
			accessibility.ScreenReader.GarmeVan.OpenDebugWindow(false);
		}

		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri(StringResolver.GetString(-1889612304), UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((DebugWindow)target).Loaded += BringWindowToTop;
				((DebugWindow)target).Closed += OnWindowClosed;
				break;
			case 3:
				LogLevelsMenu = (MenuItem)target;
				break;
			case 4:
				LogLevel0MenuItem = (MenuItem)target;
				LogLevel0MenuItem.Click += OnLogLevelChecked;
				break;
			case 5:
				LogLevel10MenuItem = (MenuItem)target;
				LogLevel10MenuItem.Click += OnLogLevelChecked;
				break;
			case 6:
				LogLevel20MenuItem = (MenuItem)target;
				LogLevel20MenuItem.Click += OnLogLevelChecked;
				break;
			case 7:
				LogLevel30MenuItem = (MenuItem)target;
				LogLevel30MenuItem.Click += OnLogLevelChecked;
				break;
			case 8:
				LogLevel40MenuItem = (MenuItem)target;
				LogLevel40MenuItem.Click += OnLogLevelChecked;
				break;
			case 9:
				LogLevel50MenuItem = (MenuItem)target;
				LogLevel50MenuItem.Click += OnLogLevelChecked;
				break;
			case 10:
				FacilitiesMenu = (MenuItem)target;
				break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
			case 17:
			case 18:
				((MenuItem)target).Click += OnFacilityChecked;
				break;
			case 19:
				UnknownFacilitiesMenuItem = (MenuItem)target;
				UnknownFacilitiesMenuItem.Click += delegate(object sender, RoutedEventArgs args)
				{
					LogViewerViewModel.AllowUnknownFacilities = ((MenuItem)sender).IsChecked;
				};
				break;
			case 20:
				LogTypesMenu = (MenuItem)target;
				break;
			case 21:
			case 22:
				((MenuItem)target).Click += OnLogTypeChecked;
				break;
			case 24:
				((Button)target).Click += OnStartPageClicked;
				break;
			case 25:
				((Button)target).Click += OnServiceLogClicked;
				break;
			case 26:
				((Button)target).Click += OnTestScreenReaderEN;
				break;
			case 27:
				((Button)target).Click += OnRestartGarmeVanClicked;
				break;
			case 28:
				((Button)target).Click += OnRestartSKVersionClicked;
				break;
			case 29:
				((Button)target).Click += OnExitGarmeVanClicked;
				break;
			case 30:
				((Button)target).Click += async delegate
				{
					await Task.Delay(1000);
					container.Resolve<IActivityTracker>().SetUserIdle();
				};
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 2:
				((Button)target).Click += delegate(object sender, RoutedEventArgs args)
				{
					((DevToolCapableUnitViewModel)((Button)sender).DataContext).Toggle();
				};
				break;
			case 23:
				((ScrollViewer)target).ScrollChanged += OnScrollChanged;
				break;
			case 31:
				((ScrollViewer)target).ScrollChanged += OnScrollChanged;
				break;
			}
		}

		private void OnDebugWindowVisibilityChanged()
		{
			if (debug.IsDebugWindowVisible)
			{
				Show();
			}
			else
			{
				Close();
			}
		}

		private bool IsNotUnknownFacilitiesMenuItem(MenuItem item)
		{
			return item != UnknownFacilitiesMenuItem;
		}

		private bool IsNotIgnoredFacility(LogEntry entry)
		{
			return !ignoredLogFacilities.Contains(entry.Facility);
		}

		private void OnTaskBarVisibilityChanged(bool isVisible)
		{
			OnPropertyChanged(StringResolver.GetString(-1889612635));
		}

		private void TriggerLogEntryCollection()
		{
			LogEntry[] entries;
			bool hasMore = false;
			lock (gatheredLogEntries)
			{
				entries = gatheredLogEntries.Take(10).ToArray();
				gatheredLogEntries.RemoveRange(0, entries.Length);
				hasMore = gatheredLogEntries.Count > 0;
			}
			LogViewerViewModel.AddLogEntries(entries);
			if (hasMore)
			{
				NotifyGatheredLogEntry();
			}
		}
	}
}
