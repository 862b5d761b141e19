using System;
using System.Drawing;
using System.Linq;
using System.Threading;

using AForge.Video.DirectShow;

namespace GarmeVan.VideoCapturing
{
	/// <summary>Main class lets you monitor multiple VideoCapturingDevices for motion.</summary>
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
	public class VideoCapturing
	{
		private readonly VideoCapturingDevice[] _devices;

		/// <summary>List of sinks notified every time image from webcam available.</summary>
		private FrameReadyEventHandler _frameReadyEvent;

		/// <summary>List of sinks notified every time motion is detected.</summary>
		private MotionDetectedEventHandler _motionDetectedEvent;

		public VideoCapturing()
		{
			var cameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);

			_devices = cameras.Cast<FilterInfo>()
					.Select(cam =>
					{
						var device = new VideoCapturingDevice(cam);
						device.FrameReady += HandleFrameReadyEvent;
						device.MotionDetection.MotionDetected += HandleMotionDetectedEvent;
						return device;
					})
					.ToArray();
		}

		/// <summary>List of all <see cref="VideoCapturingDevice" /> instances found on this system.</summary>
		public VideoCapturingDevice[] Devices { get { return _devices; } }

		private void HandleMotionDetectedEvent(VideoCapturingDevice sender, float level, Bitmap motion)
		{
			_motionDetectedEvent?.Invoke(sender, level, motion);
		}

		private void HandleFrameReadyEvent(VideoCapturingDevice sender, Bitmap frame)
		{
			_frameReadyEvent?.Invoke(sender, frame);
		}

		/// <summary>Notified every time image from webcam available. Disposing of handling eventargs will dispose the frame as well. Best is to Clone the incoming frame.</summary>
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

		/// <summary>Notified every time motion is detected.</summary>
		public event MotionDetectedEventHandler MotionDetected
		{
			add
			{
				MotionDetectedEventHandler initial;
				MotionDetectedEventHandler computed;
				do
				{
					initial = _motionDetectedEvent;
					computed = (MotionDetectedEventHandler)Delegate.Combine(initial, value);
				} while (Interlocked.CompareExchange(ref _motionDetectedEvent, computed, initial) != initial);
			}
			remove
			{
				MotionDetectedEventHandler initial;
				MotionDetectedEventHandler computed;
				do
				{
					initial = _motionDetectedEvent;
					computed = (MotionDetectedEventHandler)Delegate.Remove(initial, value);
				} while (Interlocked.CompareExchange(ref _motionDetectedEvent, computed, initial) != initial);
			}
		}
	}
}
