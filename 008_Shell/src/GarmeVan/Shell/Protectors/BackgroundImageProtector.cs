/*
 * Covers the whole virtual desktop with a borderless window that shows a configured colour and,
 * per monitor, a picture. A second window, owned by the first and created hidden, goes with it.
 * Start builds both windows on a shared window dispatcher, tracks their native handles and
 * subscribes to display changes. Display changes and RequestRefresh rebuild the pictures on that
 * same dispatcher. Every window access happens under _imageWindowLock, and rebuilding only runs
 * while the protector is starting or started.
 */
using GarmeVan.Common;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.Environment;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarmeVan.Shell.Protectors
{
    public sealed class BackgroundImageProtector : Protector
    {
        private readonly GarmeVan.Modules.Contracts.Environment.IEnvironment _environment;
		private readonly SafeConfigLoader _safeConfigLoader;
		/// <summary>
		/// Guards both window fields, so rebuilding the pictures cannot overlap with creating or
		/// releasing the windows.
		/// </summary>
		private readonly object _imageWindowLock = new object();
        private BackgroundImageWindow _imageWindow;
        private BackgroundImageWindow _imageWindowNext;
        /// <summary>
        /// Null before start and after stop. The event handler and RequestRefresh check it, so
        /// calls outside that span do nothing.
        /// </summary>
        private SharedWindowDispatcher _sharedWindowDispatcher;
        private IntPtr _protectorWindowHandle;
        private IntPtr _protectorNextWindowHandle;

        public BackgroundImageProtector(SafeConfigLoader safeConfigLoader, GarmeVan.Modules.Contracts.Environment.IEnvironment environment)
        {
			_safeConfigLoader = safeConfigLoader;
            _environment = environment;
		}

        /// <summary>
        /// Zero until the main window's handle exists, and zero again once that handle is
        /// destroyed.
        /// </summary>
        public IntPtr ProtectorWindowHandle
        {
            get
            {
                return _protectorWindowHandle;
            }
            private set
            {
                _protectorWindowHandle = value;
            }
        }

        public IntPtr ProtectorNextWindowHandle
        {
            get
            {
                return _protectorNextWindowHandle;
            }
            private set
            {
                _protectorNextWindowHandle = value;
            }
        }

        void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            if (_sharedWindowDispatcher == null)
            {
                return;
            }

            // InvokeAsync is used here, so the thread raising the display event does not wait for
            // the rebuild.
            _sharedWindowDispatcher.InvokeAsync(UpdateAllScreens, nameof(_sharedWindowDispatcher), nameof(UpdateAllScreens), nameof(BackgroundImageProtector), 40);
        }

        protected override Task OnStart()
        {
            _sharedWindowDispatcher = SharedDispatchers.GetSharedWindowDispatcher(nameof(OnStart), nameof(BackgroundImageProtector));

            SystemEventsWatcher.DisplaySettingsChanged += OnDisplaySettingsChanged;

            // Invoke is synchronous, so both windows exist and show their pictures before OnStart
            // returns.
            _sharedWindowDispatcher.Invoke(() =>
            {
                lock (_imageWindowLock)
                {
                    _imageWindow = new BackgroundImageWindow();
                    // The companion is owned by the main window and passed isInvisible, so it gets
                    // a handle but stays hidden.
                    _imageWindowNext = new BackgroundImageWindow(_imageWindow, true);

                    _imageWindow.HandleCreated += OnImageWindowHandleCreated;
                    _imageWindow.HandleDestroyed += OnImageWindowHandleDestroyed;
                    _imageWindowNext.HandleCreated += (s, a) => ProtectorNextWindowHandle = _imageWindowNext.Handle;
                    _imageWindowNext.HandleDestroyed += (s, a) => ProtectorNextWindowHandle = IntPtr.Zero;

                    // The state is still Starting at this point, which is why UpdateAllScreens
                    // accepts Starting as well as Started.
                    UpdateAllScreens();

                    _imageWindow.Show();
                    _imageWindowNext.Show();
                }
            }, nameof(OnStart), nameof(OnStart), nameof(BackgroundImageProtector), 48);

            return Task.CompletedTask;
        }

        protected override Task OnStop()
        {
            // Unsubscribing first stops new display-change rebuilds from being queued while the
            // windows are released.
            SystemEventsWatcher.DisplaySettingsChanged -= OnDisplaySettingsChanged;

            // This runs the private Dispose below on the window thread. The dispatcher is disposed
            // only after that call returns.
            _sharedWindowDispatcher?.Invoke(Dispose, nameof(OnStop), nameof(OnStop), nameof(BackgroundImageProtector), 72);
            _sharedWindowDispatcher?.Dispose();

            _sharedWindowDispatcher = null;

            return Task.CompletedTask;
        }

        /// <summary>Called before Windows exits; this protector starts no Task Manager suppression, so nothing is undone.</summary>
        internal void StopSurpressingTaskmgrAutoLaunch()
        {
        }

        internal void RequestRefresh()
        {
            // Unlike the display-change path, this waits until the rebuild has finished.
            _sharedWindowDispatcher?.Invoke(UpdateAllScreens, nameof(_sharedWindowDispatcher), nameof(UpdateAllScreens), nameof(BackgroundImageProtector), 90);
        }

        private void UpdateAllScreens()
        {
            lock (_imageWindowLock)
            {
                // Rebuilds queued just before stop see the state change here, or a null window
                // below, and return without touching anything.
                if (State != StartStopStates.Started && State != StartStopStates.Starting)
                {
                    return;
                }

				if (_imageWindow == null)
				{
					return;
				}
			
                // First clear controls
                var oldControls = new Control[_imageWindow.Controls.Count];
                // The controls are copied out first because Clear removes them without disposing
                // them. The image is taken before its box is disposed, so its file lock and GDI
                // resources are released too.
                _imageWindow.Controls.CopyTo(oldControls, 0);
                _imageWindow.Controls.Clear();
                foreach (var oldControl in oldControls)
                {
                    var oldImage = (oldControl as PictureBox)?.Image;
                    oldControl.Dispose();
                    oldImage?.Dispose();
                }

                // These are the defaults: white background, images on, Zoom fit, and
                // skin\background.gif under the current working directory. Each one survives when
                // the config cannot be read.
                var backgroundColor = Color.White;
                var enableBackgroundImage = true;

                var backgroundImageFilePathLocalApplicationData =
                    Path.Combine(
                    Directory.GetCurrentDirectory(),
                        "skin",
                        "background.gif");

                var fitMode = PictureBoxSizeMode.Zoom; ;
                var imageFilePath = backgroundImageFilePathLocalApplicationData;
                // Any exception stops reading the config at that step. Values set before it are
                // kept. For example, a bad path in Expand keeps the new colour and enabled flag
                // but falls back to the default image path.
                try
                {
                    if (_safeConfigLoader.CouldLoadConfig)
                    {
                        var backgroundConfig = ((GarmeVanConfig)_safeConfigLoader.Config).Ui.Background;
                       
                        var image = backgroundConfig.Image;
                        backgroundColor = System.Drawing.ColorTranslator.FromHtml(backgroundConfig.Color);
                        enableBackgroundImage = image.Enabled;

                        imageFilePath = _environment.Expand(image.Path);

                        // Stretch maps to StretchImage and Center to CenterImage; any other fit
                        // value falls back to Zoom.
                        switch (image.Fit)
                        {
                            case BackgroundImageFitMode.Stretch:
                                fitMode = PictureBoxSizeMode.StretchImage;
                                break;
                            case BackgroundImageFitMode.Center:
                                fitMode = PictureBoxSizeMode.CenterImage;
                                break;
                            default:
                                fitMode = PictureBoxSizeMode.Zoom;
                                break;
                        }

                    }
                }
                catch
                {
                    // ignored
                }

                // i calculate top and left by myself to avoid confusion, because the virtual screen has potentionally negativ values for left and/or top
                var minLeft = int.MaxValue;
                // Example: screens at (-1920,0)-(0,1080) and (0,0)-(2560,1440) give minLeft -1920,
                // maxRight 2560, minTop 0 and maxBottom 1440. The window is then placed at
                // (-1920,0) with size 4480x1440.
                var maxRight = int.MinValue;
                var minTop = int.MaxValue;
                var maxBottom = int.MinValue;

                foreach (var screen in Screen.AllScreens)
                {
                    var bounds = screen.Bounds;

                    minLeft = Math.Min(minLeft, bounds.Left);
                    maxRight = Math.Max(maxRight, bounds.Right);

                    minTop = Math.Min(minTop, bounds.Top);
                    maxBottom = Math.Max(maxBottom, bounds.Bottom);
                }

                _imageWindow.Location = new System.Drawing.Point(minLeft, minTop);
                _imageWindow.Size = new System.Drawing.Size(maxRight - minLeft, maxBottom - minTop);

                foreach (var screen in Screen.AllScreens)
                {
                    var pictureBoxSizeMode = fitMode;
                    var bounds = screen.Bounds;

                    // Update BackgroundImageWindow
                    _imageWindow.BackColor = backgroundColor;

                    if (!enableBackgroundImage)
                    {
                        continue;
                    }

                    // Now re-create the controls
                    var pictureBox = new PictureBox();
                    // Screen bounds are made relative to the window's origin. In the example
                    // above, the second screen's box lands at (1920,0).
                    pictureBox.Location = new System.Drawing.Point(bounds.Left - minLeft, bounds.Top - minTop);
                    pictureBox.Size = bounds.Size;
                    pictureBox.SizeMode = pictureBoxSizeMode;
                    pictureBox.BackColor = System.Drawing.Color.Transparent;

                    // Each box loads its own Image instance, so disposing one box's image cannot
                    // affect another. If the configured file fails, the default file is tried. If
                    // that fails too, the box has no image and the window colour shows through.
                    try
                    {
                        pictureBox.Image = Image.FromFile(imageFilePath);
                    }
                    catch
                    {
                        try
                        {
                            pictureBox.Image = Image.FromFile(backgroundImageFilePathLocalApplicationData);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    _imageWindow.Controls.Add(pictureBox);
                }
            }
        }

        private void OnImageWindowHandleDestroyed(object sender, EventArgs e)
        {
            ProtectorWindowHandle = IntPtr.Zero;
        }

        private void OnImageWindowHandleCreated(object sender, EventArgs e)
        {
            ProtectorWindowHandle = _imageWindow.Handle;
        }

        /// <summary>
        /// This private method is not IDisposable.Dispose. It calls Close on both windows under the
        /// lock and clears the fields, so any later UpdateAllScreens returns at the null check.
        /// </summary>
        private void Dispose()
        {
            lock (_imageWindowLock)
            {
                _imageWindowNext?.Close();
                _imageWindowNext = null;

                _imageWindow?.Close();
                _imageWindow = null;
            }
        }
    }
}
