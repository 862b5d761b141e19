/*
 * Holds browser settings whose scalar members are mostly nullable, so null can mean "not set
 * here". Clone and Merge both go through JObject trees built with the caller's Newtonsoft
 * JsonSerializer, so its converters and settings decide which members are copied and how. Merge
 * layers this instance over a defaults instance.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Configuration
{
    public class BrowserConfig
    {
        /// <summary>
        /// Deep-copies by serializing to a JObject and deserializing into TSettingsType, which may
        /// be a derived type. Members the serializer skips are not carried over.
        /// </summary>
        public TSettingsType Clone <TSettingsType>(JsonSerializer serializer) where TSettingsType : BrowserConfig
        {
            JObject jobject = JObject.FromObject(this, serializer);
            return jobject.ToObject<TSettingsType>(serializer);
        }

        /// <summary>
        /// Values set on this instance win and defaults fill the gaps. For example, AllowAutoPlay
        /// null here and true in defaults gives true, and AllowedCertificateErrorHosts ["a"] over
        /// ["b","c"] gives ["a"].
        /// </summary>
        public TResultSettingsType Merge<TResultSettingsType, TDefaultSettingsType>(TDefaultSettingsType defaults, JsonSerializer serializer)
            where TResultSettingsType : BrowserConfig
            where TDefaultSettingsType : BrowserConfig
        {
            JObject jobjectA = JObject.FromObject(this, serializer);
            JObject jobjectB = JObject.FromObject(defaults, serializer);
            // Merges this instance's tree into the defaults' tree. Nested objects such as Ui or
            // BrowserConfigForNewWindows merge property by property, null values never overwrite a
            // default, and arrays replace rather than combine.
            jobjectB.Merge(jobjectA, new JsonMergeSettings
            {
                MergeNullValueHandling = MergeNullValueHandling.Ignore,
                MergeArrayHandling = MergeArrayHandling.Replace
            });

            return jobjectB.ToObject<TResultSettingsType>(serializer);
        }

        public bool? AllowAutoPlay { get; set; }

        public string[] AllowedCertificateErrorHosts { get; set; }

        public bool? AllowRunningInsecureContent { get; set; }

        public bool? AllowSandboxing { get; set; }

        public bool? AllowZoomGesture { get; set; }

        public BrowserConfig BrowserConfigForNewWindows { get; set; }

        public BrowserConditionalFullscreenConfig ConditionalFullscreen { get; set; }

        public BrowserContextMenuConfig ContextMenu { get; set; }
        
        public double? DefaultZoomFactor { get; set; }
        
        public bool? IgnoreCertificateErrors { get; set; }

        public string OfflineStartPage { get; set; }

        public BrowserPdfViewerConfig PdfViewer { get; set; }

        public BrowserPermissionsConfig Permissions { get; set; }

        public BrowserPopupHandling? PopupHandling { get; set; }

        public bool? PrivateBrowsing { get; set; }

        public bool? StartMaximized { get; set; }

        public string StartPage { get; set; }

        public Unit2D StartPosition { get; set; }

        public Unit2D StartSize { get; set; }

        public BrowserUiConfig Ui { get; set; }

        public string UiEnhancementScript { get; set; }

        public bool? UseDefaultBrowserConfigForNewWindows { get; set; }

        public bool? UseDeviceDisplayScaleAsDefaultZoomFactor { get; set; }

        public bool? WebSecurity { get; set; }
    }
}
