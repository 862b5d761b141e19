using System;

using Dralevio.Common;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Screenshot;

/// <summary>
/// Takes screenshots of a display into files.
/// </summary>
public interface IScreenshotManager
{
  void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx,
    ScreenshotProperties prop1, ScreenshotProperties prop2, out string screenshotFileName1, out string screenshotFileName2,
    out int displayResolutionX, out int displayResolutionY);

  void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx,
    ScreenshotProperties prop, out string screenshotFileName, out int displayResolutionX, out int displayResolutionY);
}

/// <summary>
/// Size of a screenshot image (-1: none is made).
/// </summary>
public class ScreenshotProperties
{
  public int Width { get; set; }

  public int Height { get; set; }
}

/// <summary>Thrown when the display information file cannot be read.</summary>
public class InfoFileCorruptedException : Exception
{
  public InfoFileCorruptedException(string message) : base(message) { }
}

/// <summary>Thrown when the requested display does not exist.</summary>
public class MonitorNotFoundException : Exception
{
  public MonitorNotFoundException(string message) : base(message) { }
}
