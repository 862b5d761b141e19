using System;
using System.IO;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Client.Screenshot;

/// <summary>
/// Various screenshot providers.
/// </summary>
internal static partial class ScreenshotCapture
{
    #region Private Static Fields

    private static readonly ILogger _logger;

    #endregion Private Static Fields

    #region Public Static Methods

    /// <summary>
    /// Performs a screen capture according to given monitor indices, image type
    /// (<see cref="e_ScreenshotType.Base64"/>, <see cref="e_ScreenshotType.Filesystem"/>, <see cref="e_ScreenshotType.Windows"/>),
    /// quality in case of JPEG images, and the maximum width.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <param name="imageType">The image type.</param>
    /// <param name="quality">The quality.</param>
    /// <param name="maxWidth">The maximum width.</param>
    /// <param name="properties">The properties.</param>
    /// <param name="imageData">The image data. May be null (for <see cref="e_ScreenshotType.Filesystem"/> case).</param>
    /// <param name="width">The first numeric result of the capture.</param>
    /// <param name="height">The second numeric result of the capture.</param>
    public static void CaptureScreenshot(IEnvironmentDescription environment, e_ScreenshotType imageType, e_ScreenshotQuality quality, int maxWidth, ScreenshotProperties properties, out string imageData, out int width, out int height)
    {
        CaptureScreenshot(environment, imageType, quality, maxWidth, properties, null, out imageData, out _, out width, out height);
    }
    #endregion Public Static Methods

    #region Private Static Methods

    static ScreenshotCapture()
    {
        _logger = LoggerFactory.Default.Create(typeof(ScreenshotCapture));
    }

    /// <summary>
    /// Deletes the temp file.
    /// </summary>
    /// <param name="filename">The filename.</param>
    private static void DeleteTempFile(string filename)
    {
        try
        {
            if (!String.IsNullOrEmpty(filename) && File.Exists(filename))
                File.Delete(filename);
        }
        catch
        { }
    }
    #endregion Private Static Methods
}
