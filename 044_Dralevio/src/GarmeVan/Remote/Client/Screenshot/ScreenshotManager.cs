using Dralevio.Longinus.Common;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Common;
using Dralevio.Longinus.Client;

namespace GarmeVan.Remote.Client.Screenshot
{
    public class ScreenshotManager : IScreenshotManager
    {
        public ScreenshotManager()
        {
        }

        public void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx,
            ScreenshotProperties prop1, ScreenshotProperties prop2, out string screenshotFileName1, out string screenshotFileName2,
            out int displayResolutionX, out int displayResolutionY)
        {
            ScreenshotCapture.CaptureScreenshot(env, type, quality, displayIdx, prop1, prop2, out screenshotFileName1, out screenshotFileName2,
                out displayResolutionX, out displayResolutionY);
        }

        public void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx,
            ScreenshotProperties prop, out string screenshotFileName, out int displayResolutionX, out int displayResolutionY)
        {
            ScreenshotCapture.CaptureScreenshot(env, type, quality, displayIdx, prop, out screenshotFileName,
                out displayResolutionX, out displayResolutionY);
        }
    }
}
