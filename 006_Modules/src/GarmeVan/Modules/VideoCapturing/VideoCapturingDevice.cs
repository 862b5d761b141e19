using GarmeVan.Modules.Contracts.Images;
using System;
using System.Collections.Generic;
using System.Drawing;
using GarmeVan.Modules.Contracts.VideoCapturing;
using JsonRPC;
using System.Linq;
using System.Threading.Tasks;

namespace GarmeVan.Modules.VideoCapturing
{
	/// <summary>
	/// Represents a video capturing device (e.g. a webcam).
	/// </summary>
	public class VideoCapturingDevice : RPCLifeTimeAwareInstance, GarmeVan.Modules.Contracts.VideoCapturing.IVideoCapturingDevice
	{
		#region Members

		/// <summary>
		/// Actual video capturing device instance.
		/// </summary>
		private readonly global::GarmeVan.VideoCapturing.VideoCapturingDevice device;

		/// <summary>
		/// Our images instance.
		/// </summary>
		private readonly IImages images;

		/// <summary>
		/// Image that will be updated once a new frame from the video capturing device is available.
		/// </summary>
		private IImage lastFrame;

		/// <summary>
		/// Image that will be updated once a new image from the video capturing device is available.
		/// </summary>
		private IImage lastGrabbedImage;

		/// <summary>
		/// Lock object for concurrently writing to the same bitmaps.
		/// </summary>
		private readonly object bitmapLock = new object();

		/// <summary>
		/// Our motion detection instance.
		/// </summary>
		private readonly IMotionDetection motionDetection;

		/// <summary>
		/// Frame ready event handler.
		/// </summary>
		private FrameReadyEventHandler frameReady;

		#endregion Members

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoCapturingDevice"/> class.
		/// </summary>
		/// <param name="images">Our <see cref="IImages"/> instance.</param>
		/// <param name="device">The actual video capturing device.</param>
		public VideoCapturingDevice(IImages images, global::GarmeVan.VideoCapturing.VideoCapturingDevice device)
		{
			this.images = images;
			this.device = device;
			this.motionDetection = new MotionDetection(images, this, device);
			device.FrameReady += this.OnFrameReady;
		}

		/// <inheritdoc />
		public GarmeVan.Modules.Contracts.VideoCapturing.IMotionDetection MotionDetection => this.motionDetection;

		/// <inheritdoc />
		public Size Resolution => this.device.Resolution;

		/// <inheritdoc />
		public bool IsCapturing => this.device.IsCapturing;

		/// <inheritdoc />
		public string Name => this.device.Name;

		/// <inheritdoc />
		public int FrameRate
		{
			get => this.device.FrameRate;
			set => this.device.FrameRate = Math.Max(0, value);
		}

		/// <inheritdoc />
		public event FrameReadyEventHandler FrameReady
		{
			add
			{
				FrameReadyEventHandler handler;
				FrameReadyEventHandler oldHandler = this.frameReady;
				do
				{
					handler = oldHandler;
					FrameReadyEventHandler newHandler = (FrameReadyEventHandler)Delegate.Combine(handler, value);
					oldHandler = System.Threading.Interlocked.CompareExchange(ref this.frameReady, newHandler, handler);
				} while (oldHandler != handler);
			}
			remove
			{
				FrameReadyEventHandler handler;
				FrameReadyEventHandler oldHandler = this.frameReady;
				do
				{
					handler = oldHandler;
					FrameReadyEventHandler newHandler = (FrameReadyEventHandler)Delegate.Remove(handler, value);
					oldHandler = System.Threading.Interlocked.CompareExchange(ref this.frameReady, newHandler, handler);
				} while (oldHandler != handler);
			}
		}

		/// <summary>
		/// Gets a single image from the capturing device.
		/// </summary>
		/// <returns>
		/// The image.
		/// </returns>
		public async Task<IImage> GrabImage()
		{
			Bitmap bitmap = await this.device.GrabImage().ConfigureAwait(false);
			lock (this.bitmapLock)
			{
				if (this.lastGrabbedImage is not null)
				{
					this.lastGrabbedImage.LoadFromBitmap(bitmap, false);
				}
				else
				{
					this.lastGrabbedImage = this.images.CreateFromBitmap(bitmap, ownsBitmap: true);
				}
			}
			return this.lastGrabbedImage;
		}

		/// <inheritdoc />
		public void StartCapturing()
		{
			this.device.StartCapturing();
		}

		/// <inheritdoc />
		public void StopCapturing()
		{
			this.device.StopCapturing();
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			(this.motionDetection as IDisposable)?.Dispose();
			lock (this.bitmapLock)
			{
				this.device.Dispose();
				this.lastFrame?.Remove();
				this.lastGrabbedImage?.Remove();
			}
			base.Dispose();
		}

		/// <summary>
		/// Raised when new image is available.
		/// </summary>
		/// <param name="sender">
		/// The source of the event.
		/// </param>
		/// <param name="image">
		/// The new frame.
		/// </param>
		private void OnFrameReady(global::GarmeVan.VideoCapturing.VideoCapturingDevice sender, Bitmap image)
		{
			if (this.frameReady is null)
			{
				return;
			}

			lock (this.bitmapLock)
			{
				if (this.lastFrame is not null)
				{
					this.lastFrame.LoadFromBitmap(image, true);
				}
				else
				{
					this.lastFrame = this.images.CreateFromBitmap(image, ownsBitmap: false);
				}
			}

			this.frameReady?.Invoke(this, this.lastFrame);
		}
	}
}
