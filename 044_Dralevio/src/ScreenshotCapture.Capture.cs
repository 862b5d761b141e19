using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dralevio.Common;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Client.Screenshot;

/// <summary>
/// The capture core: one display into an image file of the requested type.
/// </summary>
internal static partial class ScreenshotCapture
{
    /// <summary>
    /// Captures display <paramref name="displayIdx"/> into a temporary file of <paramref name="imageType"/> (JPEG with
    /// <paramref name="quality"/>), scaled down to fit <paramref name="properties"/>, and, unless <paramref name="thumbnail"/>
    /// is null or has width -1, a second file scaled to fit it. Gives the display's resolution.
    /// </summary>
    public static void CaptureScreenshot(IEnvironmentDescription environment, e_ScreenshotType imageType, e_ScreenshotQuality quality, int displayIdx,
        ScreenshotProperties properties, ScreenshotProperties thumbnail, out string imageFile, out string thumbnailFile, out int width, out int height)
    {
        Screen[] screens = Screen.AllScreens;
        if (displayIdx < 0 || displayIdx >= screens.Length)
            throw new MonitorNotFoundException("Display " + displayIdx + " not found; displays: " + screens.Length);

        Rectangle bounds = screens[displayIdx].Bounds;
        width = bounds.Width;
        height = bounds.Height;
        using var capture = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
        using (Graphics graphics = Graphics.FromImage(capture))
            graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);

        imageFile = Save(capture, properties, imageType, quality);
        thumbnailFile = thumbnail == null || thumbnail.Width == -1 ? null : Save(capture, thumbnail, imageType, quality);
    }

    private static string Save(Bitmap capture, ScreenshotProperties size, e_ScreenshotType imageType, e_ScreenshotQuality quality)
    {
        double scale = 1.0;
        if (size != null && size.Width > 0)
            scale = Math.Min(scale, (double)size.Width / capture.Width);
        if (size != null && size.Height > 0)
            scale = Math.Min(scale, (double)size.Height / capture.Height);

        string file = Path.GetTempFileName();
        using var image = new Bitmap(capture, Math.Max(1, (int)(capture.Width * scale)), Math.Max(1, (int)(capture.Height * scale)));
        switch (imageType)
        {
            case e_ScreenshotType.JPG:
                var encoder = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                using (var parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    image.Save(file, encoder, parameters);
                }
                break;
            case e_ScreenshotType.PNG:
                image.Save(file, ImageFormat.Png);
                break;
            case e_ScreenshotType.GIFF:
                image.Save(file, ImageFormat.Gif);
                break;
            default:
                image.Save(file, ImageFormat.Bmp);
                break;
        }
        return file;
    }
}
