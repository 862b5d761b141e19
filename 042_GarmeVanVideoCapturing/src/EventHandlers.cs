using System.Drawing;

namespace GarmeVan.VideoCapturing
{
	/// <summary>Raised with each frame a <see cref="VideoCapturingDevice" /> hands on.</summary>
	public delegate void FrameReadyEventHandler(VideoCapturingDevice sender, Bitmap frame);

	/// <summary>Raised when <see cref="MotionDetection" /> sees a motion level above its threshold.</summary>
	public delegate void MotionDetectedEventHandler(VideoCapturingDevice sender, float level, Bitmap frame);

	/// <summary>How motion is marked on the frame handed to <see cref="MotionDetection.MotionDetected" />.</summary>
	public enum MotionVisualizationMode
	{
		None,
		Area,
		Border,
		Blob,
		Grid
	}
}
