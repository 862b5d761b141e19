/*
 * Shows a splash window whose progress bar follows the runtime's startup progress and then closes
 * once startup is done. Progress events are queued onto the window's dispatcher and scaled into
 * the bar. When progress reaches about 100%, the bar fades out, and the window closes only after
 * at least four seconds since construction. A close request is cancelled until the fade-out has
 * begun, while a mouse press forces the close. The bound version text is built from a localized
 * label, an environment variable, the build configuration and the entry assembly's link time.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.WPF.Controls;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Common;
using System.Runtime.CompilerServices;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    /// <summary>
    /// SplashScreen.xaml 的交互逻辑
    /// </summary>
    public partial class SplashScreen : GarmeVanWindow
    {
        /// <summary>
        /// Minimum time on screen, counted from _startTime and enforced in OnAnimationCompleted.
        /// </summary>
        private readonly TimeSpan _minTime = TimeSpan.FromSeconds(4);
        private readonly TimeSpan _fadeOutTime = TimeSpan.FromSeconds(1);
        private readonly TimeSpan _progressUpdateInterval = TimeSpan.FromSeconds(0.25);

        private readonly Contracts.Environment.IEnvironment _environment;
        private readonly ILocalization _localization;
        private bool _isFadingOut;
        private readonly bool _isBeta;

        /// <summary>
        /// MinValue means not yet started. The constructor's first UpdateStartupProgress call sets
        /// it, and the constructor then sets it again after that call.
        /// </summary>
        private DateTime _startTime = DateTime.MinValue;

        public SplashScreen(ILocalization localization, Contracts.Environment.IEnvironment environment, Common.Contracts.IRuntime runtime)
        {
            this._localization = localization;
            this._environment = environment;
            this._isBeta = runtime.IsBeta;

            lock (GlobalWpfLock.SyncRoot)
            {
                this.InitializeComponent();
            }

            this.DataContext = this;

            runtime.StartupProgressChanged += this.OnStartupProgressChanged;
            // Unsubscribes on close so later runtime events no longer reach this window.
            this.Closed += (sender, args) => runtime.StartupProgressChanged -= this.OnStartupProgressChanged;
            this.UpdateStartupProgress(runtime.StartupProgress);

            this._startTime = DateTime.UtcNow;
        }

        public string VersionInfo
        {
            get
            {
                var version = this._localization.GetString("version");
                var buildDate = this._environment.GetWellKnownVariable(WellKnownEnvironmentVariables.KIOSK_VERSION);
                var time = _getAssemblyTime();
                var configuration = this._getAssemblyConfiguration();

                // When the configuration part is empty, the result contains two adjacent spaces.
                return string.Format("{0} {1} {2} {3}", version, buildDate, configuration, time);
            }
        }

        public Visibility IsBetaVisibility => this.IsBeta ? Visibility.Visible : Visibility.Collapsed;
        public bool IsBeta => this._isBeta;

        private static DateTime _getAssemblyTime()
        {
            // Reads the PE header of the entry assembly. The dword at offset 60 gives the header's
            // position, and the link timestamp sits 8 bytes after it, both within the first 2048
            // bytes.
            var buffer = new byte[2048];

            using (var fileStream = new System.IO.FileStream(Assembly.GetEntryAssembly().Location, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                fileStream.Read(buffer, 0, 2048);
            }

            // The timestamp counts seconds since 1970-01-01 UTC.
            var dt = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(BitConverter.ToInt32(buffer, BitConverter.ToInt32(buffer, 60) + 8));
            // Only the whole hours of the local offset are added, so a +5:30 zone shifts by just 5
            // hours.
            return dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
        }

        private void OnStartupProgressChanged(float newProgress)
        {
            // Events can arrive on any thread, so the update is queued on the UI dispatcher.
            this.Dispatcher.InvokeAsync(() => this.UpdateStartupProgress(newProgress));
        }

        private async void UpdateStartupProgress(float newProgress)
        {
            if (this._startTime == DateTime.MinValue)
            {
                this._startTime = DateTime.UtcNow;
            }

            // Maps 0..1 onto 10%..100%. For example, 0 shows 0.1, 0.5 shows 0.55, and 1 shows 1.0.
            var progress = 0.1f + 0.9f * newProgress;
            this.StartupProgressBar.SetPercent(progress, this._progressUpdateInterval);
            // Anything from 0.99 to 1.01 counts as complete.
            if (Math.Abs(newProgress - 1f) < 0.01f)
            {
                // Set before the delay so that close requests stop being cancelled from this
                // point.
                this._isFadingOut = true;
                // Waits out the bar's final 0.25 s fill before fading.
                await Task.Delay(this._progressUpdateInterval);
                this.StartFadeOutAnimation();
            }
        }

        private void StartFadeOutAnimation()
        {
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                FillBehavior = FillBehavior.Stop,
                Duration = this._fadeOutTime
            };

            var storyboard = new Storyboard
            {
                Children = { animation }
            };

            Storyboard.SetTarget(animation, this.StartupProgressBar);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            storyboard.Completed += this.OnAnimationCompleted;
            storyboard.Begin();
        }

        private async void OnAnimationCompleted(object sender, EventArgs e)
        {
            this.StartupProgressBar.Visibility = Visibility.Hidden;
            // This value is really the elapsed time. If 1.5 s has passed, the wait is 2.5 s; if 5
            // s has passed, it is 0.
            var remaining = (DateTime.UtcNow - this._startTime);
            var remainingTime = TimeSpan.FromMilliseconds(
                Math.Max(0, this._minTime.TotalMilliseconds - remaining.TotalMilliseconds));

            await Task.Delay(remainingTime);
            this.ForceClose();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !this._isFadingOut;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ForceClose();
        }

        private string _getAssemblyConfiguration()
        {
            var artifactVersion = Assembly.GetEntryAssembly().GetCustomAttributes<AssemblyConfigurationAttribute>().FirstOrDefault()?.Configuration ?? String.Empty;
            // For a non-beta runtime, any configuration other than trace is hidden.
            if (!String.IsNullOrEmpty(artifactVersion) && !this.IsBeta && !artifactVersion.Equals("trace", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }

            // Examples for a beta runtime: "trace" gives "(trace-beta)", "semver1" gives
            // "(semver1-internal)" and "Release" gives "(Release-beta)".
            if (artifactVersion == "trace")
            {
                artifactVersion += "-beta";
            }
            else if (artifactVersion.StartsWith("semver"))
            {
                artifactVersion += "-internal";
            }
            else if (!String.IsNullOrEmpty(artifactVersion))
            {
                artifactVersion += "-beta";
            }
            else
            {
                // No configuration attribute means nothing is shown.
                return string.Empty;
            }

            var configuration = "(" + artifactVersion + ")";
            return configuration;
        }
    }
}
