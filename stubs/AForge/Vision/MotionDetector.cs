// Stand-in for AForge.Vision.Motion (package not served), written from GarmeVan's calls: it does the work for real.
// A detector compares each frame with its background model and yields a motion map and a level (0..1); zones
// limit the map; a processing marks the motion on the frame.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Vision.Motion
{
	public interface IMotionDetector
	{
		/// <summary>Share of the frame's pixels in motion after the last frame, 0..1.</summary>
		float MotionLevel { get; }

		/// <summary>Motion map of the last frame, [y, x].</summary>
		bool[,] MotionFrame { get; }

		void ProcessFrame(Bitmap videoFrame);

		void Reset();
	}

	public interface IMotionProcessing
	{
		void ProcessFrame(Bitmap videoFrame, bool[,] motionFrame);

		void Reset();
	}

	public class MotionDetector
	{
		private readonly IMotionDetector _detector;

		public MotionDetector(IMotionDetector detector)
		{
			_detector = detector;
		}

		/// <summary>Parts of the frame watched for motion; null or empty watches all of it.</summary>
		public Rectangle[] MotionZones { get; set; }

		public IMotionProcessing MotionProcessingAlgorithm { get; set; }

		/// <summary>Feeds one frame; returns its motion level (0..1) and marks the frame if a processing is set.</summary>
		public float ProcessFrame(Bitmap videoFrame)
		{
			_detector.ProcessFrame(videoFrame);
			var motion = _detector.MotionFrame;
			var level = _detector.MotionLevel;
			var zones = MotionZones;
			if (motion != null && zones != null && zones.Length > 0)
			{
				int moving = 0, height = motion.GetLength(0), width = motion.GetLength(1);
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
					{
						if (motion[y, x] && Array.Exists(zones, z => z.Contains(x, y)))
							moving++;
						else
							motion[y, x] = false;
					}
				level = (float)moving / (width * height);
			}
			if (motion != null)
				MotionProcessingAlgorithm?.ProcessFrame(videoFrame, motion);
			return level;
		}

		public void Reset()
		{
			_detector.Reset();
			MotionProcessingAlgorithm?.Reset();
		}
	}

	/// <summary>Background model: the first frame, then moved one grey level a frame towards each new frame.</summary>
	public class SimpleBackgroundModelingDetector : IMotionDetector
	{
		private int[] _background;
		private int _width, _height;

		/// <summary>Grey-level difference from the background above which a pixel moves.</summary>
		public int DifferenceThreshold { get; set; } = 15;

		public float MotionLevel { get; private set; }

		public bool[,] MotionFrame { get; private set; }

		public void ProcessFrame(Bitmap videoFrame)
		{
			var grey = Pixels.Read(videoFrame);
			for (int i = 0; i < grey.Length; i++)
			{
				int c = grey[i];
				grey[i] = (((c >> 16) & 0xFF) * 30 + ((c >> 8) & 0xFF) * 59 + (c & 0xFF) * 11) / 100;
			}
			if (_background == null || _width != videoFrame.Width || _height != videoFrame.Height)
			{
				_width = videoFrame.Width;
				_height = videoFrame.Height;
				_background = grey;
				MotionFrame = new bool[_height, _width];
				MotionLevel = 0;
				return;
			}
			var motion = new bool[_height, _width];
			int moving = 0;
			for (int i = 0; i < grey.Length; i++)
			{
				int diff = grey[i] - _background[i];
				if (Math.Abs(diff) > DifferenceThreshold)
				{
					motion[i / _width, i % _width] = true;
					moving++;
				}
				_background[i] += Math.Sign(diff);
			}
			MotionFrame = motion;
			MotionLevel = (float)moving / grey.Length;
		}

		public void Reset()
		{
			_background = null;
		}
	}

	internal static class Pixels
	{
		/// <summary>The frame's pixels as ARGB, row after row.</summary>
		public static int[] Read(Bitmap bitmap)
		{
			var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				var pixels = new int[bitmap.Width * bitmap.Height];
				for (int y = 0; y < bitmap.Height; y++)
					Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bitmap.Width, bitmap.Width);
				return pixels;
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}

		public static void Write(Bitmap bitmap, int[] pixels)
		{
			var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < bitmap.Height; y++)
					Marshal.Copy(pixels, y * bitmap.Width, data.Scan0 + y * data.Stride, bitmap.Width);
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}
	}
}
