// Stand-in for AForge.Video.DirectShow (package not served; a device, not rebuilt): no DirectShow here.
// The cameras are the names in the environment variable AFORGE_CAMERAS (separated by ';'), or those put in
// FilterInfoCollection.StandInCameras; none is a valid machine. A camera draws generated frames (a square
// moving over a dark field) from a timer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace AForge.Video.DirectShow
{
	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
	}

	public class FilterInfo
	{
		public FilterInfo(string monikerString)
		{
			MonikerString = monikerString;
			Name = monikerString;
		}

		public string Name { get; }

		public string MonikerString { get; }
	}

	public class FilterInfoCollection : ReadOnlyCollectionBase
	{
		/// <summary>The stand-in cameras of this machine.</summary>
		public static List<string> StandInCameras = new List<string>(
			(Environment.GetEnvironmentVariable("AFORGE_CAMERAS") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

		public FilterInfoCollection(Guid category)
		{
			if (category == FilterCategory.VideoInputDevice)
				foreach (var name in StandInCameras)
					InnerList.Add(new FilterInfo(name));
		}
	}

	public class VideoCapabilities
	{
		public Size FrameSize { get; internal set; }
	}

	public class VideoCaptureDevice
	{
		private readonly object _sync = new object();
		private Timer _timer;
		private int _frameIndex;
		private int _busy;

		public VideoCaptureDevice(string deviceMoniker)
		{
			Source = deviceMoniker;
		}

		public string Source { get; }

		/// <summary>Null until the device has been started.</summary>
		public VideoCapabilities VideoResolution { get; set; }

		public event NewFrameEventHandler NewFrame;

		public void Start()
		{
			lock (_sync)
			{
				if (_timer != null)
					return;
				VideoResolution = new VideoCapabilities { FrameSize = new Size(160, 120) };
				_timer = new Timer(_ => Tick(), null, 0, 40);
			}
		}

		public void Stop()
		{
			lock (_sync)
			{
				_timer?.Dispose();
				_timer = null;
			}
		}

		private void Tick()
		{
			// one frame at a time; the handlers run outside the lock, so they may start or stop the device
			if (Interlocked.Exchange(ref _busy, 1) == 1)
				return;
			try
			{
				Size size;
				int index;
				lock (_sync)
				{
					if (_timer == null)
						return;
					size = VideoResolution.FrameSize;
					index = _frameIndex++;
				}
				using (var frame = new Bitmap(size.Width, size.Height))
				{
					using (var g = Graphics.FromImage(frame))
					{
						g.Clear(Color.FromArgb(30, 30, 30));
						g.FillRectangle(Brushes.White, (index * 8) % size.Width, size.Height / 3, 32, 32);
					}
					NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
				}
			}
			finally
			{
				Volatile.Write(ref _busy, 0);
			}
		}
	}
}
