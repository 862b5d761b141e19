/*
 * Shows a window in a corner of the primary screen that holds either the current session URL as a
 * QR code with a localized message, or a localized error message with an error image. SetUrl and
 * SetError store their values in static fields, so every instance sees the last URL and error.
 * Both then go through UpdateDisplay, where any error other than None wins over the URL. The
 * corner comes from the configured start position. The horizontal side can flip when the mouse
 * enters the edge area, and a size change re-applies the side last used.
 */
using QRCoder;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.RemoteControl;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Input;
using GarmeVan.WPF.Controls;
using System;
using System.Drawing;
using System.Media;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Bitmap = System.Drawing.Bitmap;

namespace GarmeVan.Modules.RemoteControl
{
    /// <summary>
    /// Interaktionslogik für SessionCodeDisplay.xaml
    /// </summary>
    public partial class SessionCodeDisplay
    {
        #region Constructor

        public SessionCodeDisplay(RemoteControlConfig remoteControlConfig, ILocalization localization, ITheme theme, IWindows windows)
        {
            // Fields are set before InitializeComponent and UpdateDisplay, because UpdateDisplay
            // reads them and may already show the window.
            this.windows = windows;
            this.remoteControlConfig = remoteControlConfig;
            this.localization = localization;
            this.theme = theme;

            InitializeComponent();

            // Only the outer edge gets the vertical margin: a top position pads the top and leaves
            // the bottom at 0, a bottom position does the reverse.
            contentBorder.Margin = new Thickness(
                remoteControlConfig.Ui.MarginLeftRight,
                GetIsTop() ? remoteControlConfig.Ui.MarginTopBottom : 0,
                remoteControlConfig.Ui.MarginLeftRight,
                GetIsTop() ? 0 : remoteControlConfig.Ui.MarginTopBottom
            );

            qrCodeRow.Height = new GridLength(remoteControlConfig.Ui.QrCodeSize);
            qrCodeGrid.Width = remoteControlConfig.Ui.QrCodeSize;

            // The config value goes through int into QRCoder's ECCLevel, so both enums must use
            // the same numeric order.
            eccLevel = (int) remoteControlConfig.Ui.QrCodeErrorCorrectionLevel;

            messageText.FontSize = remoteControlConfig.Ui.FontSize;

            UpdateDisplay();
        }

        #endregion

        #region Window

        private void SessionCodeDisplay_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The native handle only exists once the window is loaded, which is why the window
            // lookup happens here and not in the constructor.
            var handle = new WindowInteropHelper(this).Handle;
            var window = windows.FindByHandle(handle.ToInt64());
            window.IsTaskbarWindow = false;
            window.SetZOrderPreference(ZOrderPreference.AlignedToGarmeVanWindows);

            UpdateWindowPosition(GetIsLeft());
        }

        /// <summary>
        /// Snaps the window flush to a corner of the primary screen; on a 1920-wide screen a
        /// 300-wide window on the right side gets X = 1920 - 300 = 1620.
        /// </summary>
        private void UpdateWindowPosition(bool leftSide)
        {
            var screenSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            var newX = leftSide ? screenSize.Left : screenSize.Right - DpiAwareWidth;
            var newY = GetIsTop() ? screenSize.Top : screenSize.Bottom - DpiAwareHeight;

            DpiAwareLeft = newX;
            DpiAwareTop = newY;

            // Remembered so that a size change keeps the side and the edge hover can flip it.
            wasLeft = leftSide;
        }

        private void FixedQrCode_OnLeftEdge_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (remoteControlConfig.Ui.FixedQrCodeDisplay)
            {
                return;
            }

            UpdateWindowPosition(!wasLeft);
        }

        private void SessionCodeDisplay_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Deferred through the dispatcher so that placement runs after layout, when
            // DpiAwareWidth and DpiAwareHeight hold the new size.
            Dispatcher.InvokeAsync(() => UpdateWindowPosition(wasLeft));
        }

        #endregion

        #region Property

        public void SetUrl(string url)
        {
            code = url;
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            if (error == Errors.None)
            {
                HandleSessionCode();
                return;
            }

            HandleError();
        }

        private void HandleSessionCode()
        {
            // A null URL hides the window instead of drawing an empty code.
            if (code == null)
            {
                Hide();
                return;
            }

            messageText.Text = string.Format(localization.GetString("SessionCodeDisplay-Text"), code).Trim();

            // The icon path is resolved against the current directory; with no path set, the code
            // is drawn without a centre icon.
            using var icon = string.IsNullOrEmpty(remoteControlConfig.Ui.QrCodeIconFilePath) ? null : new Bitmap(System.IO.Path.GetFullPath(remoteControlConfig.Ui.QrCodeIconFilePath));
            using var payloadGenerator = new QRCodeGenerator();

            using var codeData = payloadGenerator.CreateQrCode(
                new PayloadGenerator.Url(code).ToString(),
                (QRCoder.QRCodeGenerator.ECCLevel)eccLevel);

            using var qrCode = new QRCoder.QRCode(codeData);

            var oddOdd = Colors.White;
            var evenEven = Colors.Black;

            // QRCoder arguments: 20 pixels per module, dark and light colours, optional icon at 27
            // percent of the image with a 6-pixel border, and a quiet zone drawn around the code.
            using var graphics =
                qrCode.GetGraphic(20, evenEven.ToColor(), oddOdd.ToColor(), icon, 27, 6, true);

            // The image is cleared first, then the new bitmap is set with nearest-neighbour
            // scaling, so module edges stay sharp when WPF scales the image.
            UpdateCode(null, BitmapScalingMode.HighQuality);
            var oldQr = graphics.ToImageSource();
            UpdateCode(oldQr, BitmapScalingMode.NearestNeighbor);

            Show();
        }

        private void UpdateCode(ImageSource source, BitmapScalingMode scalingMode)
        {
            qrImage.Source = source;
            RenderOptions.SetBitmapScalingMode(qrImage, scalingMode);
        }

        private void HandleError()
        {
            // Errors is used as a flag set. Enum.GetValues returns the values in ascending numeric
            // order, so the lowest flag that is fully set picks the message. If no flag matches,
            // the previous text stays.
            foreach (var value in (Errors[]) Enum.GetValues(typeof(Errors)))
            {
                if (value == Errors.None)
                {
                    continue;
                }

                if ((error & value) != value)
                {
                    continue;
                }

                var name = value.ToString();
                // A flag named FooBar becomes the key "SessionCodeDisplay-Error-fooBar".
                name = name.Substring(0, 1).ToLowerInvariant() + name.Substring(1);
                messageText.Text = localization.GetString("SessionCodeDisplay-Error-" + name);
                break;
            }

            using var errorImage = (Bitmap)Image.FromFile("Files/site_message_error.png");
            var scaledError = errorImage.ToImageSource();
            UpdateCode(scaledError, BitmapScalingMode.HighQuality);

            if (remoteControlConfig.Ui.HideOnError)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void SetError(Errors error)
        {
            // Qualified with the class name because the field is static and would otherwise be
            // hidden by the parameter.
            SessionCodeDisplay.error = error;
            UpdateDisplay();
        }

        /// <summary>
        /// Only TopLeft and BottomLeft count as left; any other value places the window on the
        /// right.
        /// </summary>
        private bool GetIsLeft()
        {
            return remoteControlConfig.Ui.StartPosition == RemoteControlStartPosition.TopLeft || remoteControlConfig.Ui.StartPosition == RemoteControlStartPosition.BottomLeft;
        }

        private bool GetIsTop()
        {
            return remoteControlConfig.Ui.StartPosition == RemoteControlStartPosition.TopLeft || remoteControlConfig.Ui.StartPosition == RemoteControlStartPosition.TopRight;
        }

        #endregion

        #region Variables

        private readonly IWindows windows;
        private readonly int eccLevel;
        private bool wasLeft;
        private static string code;
        private static Errors error;
        private readonly RemoteControlConfig remoteControlConfig;
        private readonly ILocalization localization;
        private readonly ITheme theme;

        #endregion
    }
}
