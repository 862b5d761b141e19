/*
 * Gathers the GarmeVan configuration sections and a Version string into one object, where each
 * read/write property simply stores into or returns its private backing field. No property
 * validates, copies or reacts to what it is given, so whatever a caller assigns is exactly what
 * later readers get back. The only work done at construction is giving Custom an empty Newtonsoft
 * JObject. Every other member starts at its type's default until something assigns it.
 */
using System;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Configuration
{
    public class GarmeVanConfig
	{
        #region Fields (26)

        /// <summary>
        /// Each backing field is touched only by its matching property; the class keeps no other
        /// state and no logic that reads one field to decide another.
        /// </summary>
        private AccessibilityConfig accessibility;
        private ActivityTrackerConfig activityTracker;
        private ApplicationConfig[] applications;
        private AuthenticationConfig authentication;
        private ClientSettings clientSettings;
        private ContentPlayerConfig contentPlayer;
        /// <summary>
        /// Declared as object rather than a specific type, so it can hold any value; the
        /// constructor's JObject is only the starting value and may later be replaced, including
        /// with null.
        /// </summary>
        private object custom;
        private DebugConfig debug;
        private DeviceRegistrationConfig[] devices;
        private DownloadsConfig downloads;
        private FileManagerConfig fileManager;
        private LocalFileServer localFileServer;
        private LogoutConfig logout;
        private PathRemappingConfig[] pathRemappings;
        private PaymentConfig payment;
        private PluginConfig[] plugins;
        private PrintingConfig printing;
        private RemoteClientConfig remoteClient;
        private RemoteControlConfig remoteControl;
        private SecurityConfig security;
        private SpeechRecognizerConfig speechRecognizer;
        private StartupApplicatonConfig startupApplication;
        private SystemConfig system;
        private UiConfig ui;
        private string version;
        private WebFilterConfig webFilter;

        #endregion Fields

        #region Constructors (1)

        public GarmeVanConfig()
		{
            // Starting Custom as an empty JObject gives a fresh instance a non-null Custom, so
            // code reading it right after construction need not check for null unless someone has
            // since set it.
            this.Custom = new JObject();
        }

        #endregion Constructors

        #region Properties (26)

        public AccessibilityConfig Accessibility
        {
            get { return this.accessibility; }
            set { this.accessibility = value; }
        }

        public ActivityTrackerConfig ActivityTracker
        {
            get { return this.activityTracker; }
            set { this.activityTracker = value; }
        }

        /// <summary>
        /// Array sections such as this one stay null until assigned, and because the getter hands
        /// back the stored array itself, changes made to its elements through any reference are
        /// seen by every reader.
        /// </summary>
        public ApplicationConfig[] Applications
        {
            get { return this.applications; }
            set { this.applications = value; }
        }

        public AuthenticationConfig Authentication
        {
            get { return this.authentication; }
            set { this.authentication = value; }
        }

        public ClientSettings ClientSettings
        {
            get { return this.clientSettings; }
            set { this.clientSettings = value; }
        }

        public ContentPlayerConfig ContentPlayer
        {
            get { return this.contentPlayer; }
            set { this.contentPlayer = value; }
        }

        public object Custom
        {
            get { return this.custom; }
            set { this.custom = value; }
        }

        public DebugConfig Debug
        {
            get { return this.debug; }
            set { this.debug = value; }
        }

        public DeviceRegistrationConfig[] Devices
        {
            get { return this.devices; }
            set { this.devices = value; }
        }

        public DownloadsConfig Downloads
        {
            get { return this.downloads; }
            set { this.downloads = value; }
        }

        public FileManagerConfig FileManager
        {
            get { return this.fileManager; }
            set { this.fileManager = value; }
        }

        public LocalFileServer LocalFileServer
        {
            get { return this.localFileServer; }
            set { this.localFileServer = value; }
        }

        public LogoutConfig Logout
        {
            get { return this.logout; }
            set { this.logout = value; }
        }

        public PathRemappingConfig[] PathRemappings
        {
            get { return this.pathRemappings; }
            set { this.pathRemappings = value; }
        }

        public PaymentConfig Payment
        {
            get { return this.payment; }
            set { this.payment = value; }
        }

        public PluginConfig[] Plugins
        {
            get { return this.plugins; }
            set { this.plugins = value; }
        }

        public PrintingConfig Printing
        {
            get { return this.printing; }
            set { this.printing = value; }
        }

        public RemoteClientConfig RemoteClient
        {
            get { return this.remoteClient; }
            set { this.remoteClient = value; }
        }

        public RemoteControlConfig RemoteControl
        {
            get { return this.remoteControl; }
            set { this.remoteControl = value; }
        }

        public SecurityConfig Security
        {
            get { return this.security; }
            set { this.security = value; }
        }

        public SpeechRecognizerConfig SpeechRecognizer
        {
            get { return this.speechRecognizer; }
            set { this.speechRecognizer = value; }
        }

        public StartupApplicatonConfig StartupApplication
        {
            get { return this.startupApplication; }
            set { this.startupApplication = value; }
        }

        /// <summary>
        /// A member named System hides the System namespace for simple-name lookup inside this
        /// class body, so code added here that needs the namespace must write global::System.
        /// </summary>
        public SystemConfig System
        {
            get { return this.system; }
            set { this.system = value; }
        }

        public UiConfig Ui
        {
            get { return this.ui; }
            set { this.ui = value; }
        }

        /// <summary>
        /// Version is a plain string with no format check and is null on a new instance.
        /// </summary>
        public string Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        public WebFilterConfig WebFilter
        {
            get { return this.webFilter; }
            set { this.webFilter = value; }
        }

        #endregion Properties
    }
}
