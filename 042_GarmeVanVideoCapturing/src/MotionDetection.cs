using System;
using System.Drawing;
using System.Threading;

using AForge.Vision.Motion;

namespace GarmeVan.VideoCapturing
{
	/// <summary>Provides functionality to monitor for motion based on an incoming stream of <see cref="VideoCapturingDevice" /> frames.</summary>
	public class MotionDetection
	{
		/// <summary>To prevent parallel thread interaction.</summary>
		private readonly object _lockObj = new object();

		/// <summary>Allow motion messages (if the motion level is above the specified threshold).</summary>
		private bool _allowMessages;

		private DateTime _dateLastFrame = DateTime.MinValue;

		/// <summary>The device whose frames are monitored.</summary>
		private readonly VideoCapturingDevice _owner;

		/// <summary>Do motion detection using the background modeling algorithm.</summary>
		private readonly MotionDetector _motionDetector;

		/// <summary>What type of video mode should be visualized?</summary>
		private MotionVisualizationMode _visMode;

		private bool _isEnabled;

		private int _frameRate;

		private float _motionDetectionThreshold;

		/// <summary>Notified every time motion is detected.</summary>
		private MotionDetectedEventHandler _motionDetectedEvent;

		public MotionDetection(VideoCapturingDevice owner)
		{
			_owner = owner;
			_motionDetector = new MotionDetector(new SimpleBackgroundModelingDetector());
		}

		/// <summary>A flag to indicate if a motion event handler is registered to listen and process events.</summary>
		public bool Enabled
		{
			get { return _isEnabled; }
			set
			{
				if (_isEnabled == value)
					return;

				_isEnabled = value;

				if (_isEnabled)
				{
					_dateLastFrame = DateTime.MinValue;

					_owner.AcquireCapture();

					_owner.GetCaptureDevice().NewFrame += InternalDevice_MotionNewFrame;
				}
				else
				{
					_owner.ReleaseCapture();

					_owner.GetCaptureDevice().NewFrame -= InternalDevice_MotionNewFrame;
				}
			}
		}

		private void InternalDevice_MotionNewFrame(object sender, AForge.Video.NewFrameEventArgs e)
		{
			var dateThisFrame = DateTime.UtcNow;
			if (FrameRate != 0)
			{
				if (dateThisFrame - _dateLastFrame < TimeSpan.FromSeconds(1f / FrameRate))
					return;
			}
			_dateLastFrame = dateThisFrame;

			using (var bitmap = (Bitmap)e.Frame.Clone())
			{
				float processedFrames;

				lock (_lockObj)
				{
					//Get the processed frames.
					processedFrames = _motionDetector.ProcessFrame(bitmap);
				}

				if (processedFrames > MotionDetectionThreshold && _allowMessages)
				{
					_allowMessages = false;

					_motionDetector.Reset();
					_motionDetectedEvent?.Invoke(_owner, processedFrames, bitmap);
				}
				else
					_allowMessages = true;
			}
		}

		/// <summary>Threshold, from 0 to 1, to control how much a condition can change before fireing event.</summary>
		public float MotionDetectionThreshold { get { return _motionDetectionThreshold; } set { _motionDetectionThreshold = value; } }

		/// <summary>Event is notified every time motion is detected.</summary>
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

		/// <summary>Identifies which parts of the image to monitor for motion.</summary>
		public Rectangle[] MotionZones { get { return _motionDetector.MotionZones; } set { _motionDetector.MotionZones = value; } }

		/// <summary>How often to check that frames are different?</summary>
		public int FrameRate { get { return _frameRate; } set { _frameRate = Math.Max(0, value); } }

		/// <summary>What type of video mode should be visualized?</summary>
		public MotionVisualizationMode VisualizationMode
		{
			get
			{
				lock (_lockObj)
				{
					return _visMode;
				}
			}
			set
			{
				lock (_lockObj)
				{
					if (_visMode == value)
						return;

					_visMode = value;
					IMotionProcessing processAlgo = null;
					switch (_visMode)
					{
						case MotionVisualizationMode.Area:
							processAlgo = new MotionAreaHighlighting();
							break;

						case MotionVisualizationMode.Border:
							processAlgo = new MotionBorderHighlighting();
							break;

						case MotionVisualizationMode.Blob:
							processAlgo = new BlobCountingObjectsProcessing();
							break;

						case MotionVisualizationMode.Grid:
							processAlgo = new GridMotionAreaProcessing(16, 16);
							break;

						case MotionVisualizationMode.None:
							break;
					}

					_motionDetector.MotionProcessingAlgorithm = processAlgo;
				}
			}
		}
	}
}
