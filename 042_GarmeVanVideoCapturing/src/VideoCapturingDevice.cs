using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

using AForge.Video.DirectShow;

namespace GarmeVan.VideoCapturing
{
	/// <summary>Wraps a camera device, which can be used for frame capturing or motion detection.</summary>
	/// <example>
	///     <para>Start the first device using API</para>
	///     <code>
	/// 		videoCapturing.Devices[0].MotionDetection.FrameRate = 5;
	/// 		videoCapturing.Devices[0].MotionDetection.VisualizationMode = MotionVisualizationMode.Border;
	/// 
	/// 		videoCapturing.Devices[0].FrameRate = 20;
	/// 
	/// 		videoCapturing.Devices[0].StartCapturing(); // Each Start* call must be balanced with a Stop* call somewhere!
	/// 
	/// 		videoCapturing.Devices[0].MotionDetection.Enabled = true; // Each Enabled = true call must be balanced with Enabled = false!
	///         </code>
	/// </example>
	public class VideoCapturingDevice : IDisposable
	{
		/// <summary>The physical device.</summary>
		private readonly FilterInfo _camera;

		/// <summary>Maximum number of FrameReady events per second; 0 means no limit.</summary>
		private int _frameRate;

		private DateTime _dateLastFrame = DateTime.MinValue;

		private int _globalStartFlag;

		/// <summary>To prevent parallel thread interaction.</summary>
		private readonly object _lockObj = new object();

		/// <summary>Motion detection fed by this device.</summary>
		private readonly MotionDetection _motionDetection;

		private AForge.Video.DirectShow.VideoCaptureDevice _videoDevice;

		/// <summary>List of sinks notified every time image from webcam available.</summary>
		private FrameReadyEventHandler _frameReadyEvent;

		public VideoCapturingDevice(FilterInfo filterInfo)
		{
			this._camera = filterInfo;
			_motionDetection = new MotionDetection(this);
		}

		/// <summary>Motion detection fed by this device.</summary>
		public MotionDetection MotionDetection { get { return _motionDetection; } }

		/// <summary>Resolution of the camera, or an empty size if none is selected.</summary>
		public Size Resolution
		{
			get
			{
				if (GetCaptureDevice().VideoResolution != null)
					return GetCaptureDevice().VideoResolution.FrameSize;

				return default(Size);
			}
		}

		internal AForge.Video.DirectShow.VideoCaptureDevice GetCaptureDevice()
		{
			return _videoDevice ?? (_videoDevice = new AForge.Video.DirectShow.VideoCaptureDevice(_camera.MonikerString));
		}

		internal void AcquireCapture()
		{
			lock (_lockObj)
			{
				if (++_globalStartFlag == 1)
					GetCaptureDevice().Start();
			}
		}

		internal void ReleaseCapture()
		{
			lock (_lockObj)
			{
				if (--_globalStartFlag == 0)
					GetCaptureDevice().Stop();
			}
		}

		/// <summary>Start the camera and enable <see cref="FrameReady" /> events.</summary>
		public void StartCapturing()
		{
			if (IsCapturing)
				return;
			_dateLastFrame = DateTime.MinValue;
			IsCapturing = true;

			GetCaptureDevice().NewFrame += InternalDevice_CaptureNewFrame;

			AcquireCapture();
		}

		private void InternalDevice_CaptureNewFrame(object sender, AForge.Video.NewFrameEventArgs e)
		{
			var dateThisFrame = DateTime.UtcNow;
			if (FrameRate != 0)
			{
				if (dateThisFrame - _dateLastFrame < TimeSpan.FromSeconds(1f / FrameRate))
					return;
			}
			_dateLastFrame = dateThisFrame;

			using (var bitmap = (Bitmap)e.Frame.Clone())
				_frameReadyEvent?.Invoke(this, bitmap);
		}

		/// <summary>Stop capturing camera frames.</summary>
		public void StopCapturing()
		{
			if (!IsCapturing)
				return;

			IsCapturing = false;
			GetCaptureDevice().NewFrame -= InternalDevice_CaptureNewFrame;
			ReleaseCapture();
		}

		/// <summary>Capture a single frame from the camera. Not recommended since the camera needs to initialize.</summary>
		/// <returns>Returned frame must be disposed after use.</returns>
		public Task<Bitmap> GrabImage()
		{
			var waitEvent = new ManualResetEvent(false);
			Bitmap result = null;
			AForge.Video.NewFrameEventHandler handler = null;
			handler = (sender, e) =>
			{
				GetCaptureDevice().NewFrame -= handler;
				result = (Bitmap)e.Frame.Clone();
				waitEvent.Set();
			};
			GetCaptureDevice().NewFrame += handler;
			AcquireCapture();

			return Task.Run(() =>
			{
				waitEvent.WaitOne();
				waitEvent.Dispose();
				ReleaseCapture();

				return result;
			});
		}

		/// <summary>Is this device capturing?</summary>
		public bool IsCapturing { get; private set; }

		public string Name { get { return _camera.Name; } }

		/// <summary>Maximum number of FrameReady events per second; 0 means no limit.</summary>
		public int FrameRate { get { return _frameRate; } set { _frameRate = Math.Max(0, value); } }

		/// <summary>When does outside code want to hear about new captures?</summary>
		public event FrameReadyEventHandler FrameReady
		{
			add
			{
				FrameReadyEventHandler initial;
				FrameReadyEventHandler computed;
				do
				{
					initial = _frameReadyEvent;
					computed = (FrameReadyEventHandler)Delegate.Combine(initial, value);
				} while (Interlocked.CompareExchange(ref _frameReadyEvent, computed, initial) != initial);
			}
			remove
			{
				FrameReadyEventHandler initial;
				FrameReadyEventHandler computed;
				do
				{
					initial = _frameReadyEvent;
					computed = (FrameReadyEventHandler)Delegate.Remove(initial, value);
				} while (Interlocked.CompareExchange(ref _frameReadyEvent, computed, initial) != initial);
			}
		}

		/// <summary>Stops capturing.</summary>
		public void Dispose()
		{
			StopCapturing();
		}
	}
}
