/*
 * Grabs a screen rectangle into a bitmap, scales it to fit within the requested box while keeping
 * its aspect ratio, and encodes it as PNG or JPEG with a quality setting. Create and
 * CreateFromRawArea only convert their input into a pixel rectangle and hand it to
 * CreateFromRectangle.
 */
using ScreenShot.Areas;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ScreenShot.Screenshots
{
	public enum ScreenShotFileType
	{
		Auto,
		Png,
		Jpeg,
		/// <summary>
		/// Jpg shares Jpeg's value, so a ".jpg" extension parses to the same format in Auto mode.
		/// </summary>
		Jpg = Jpeg
	}

	public class Screenshots
	{
		public static void Create(string filePath, ScreenShotFileType type, int width, int height, float qualityPercentage)
		{
			// MonitorReference.None makes the percentage area span the bounding box of all
			// monitors.
			CreateFromRawArea(new RawArea(0f, 0f, 1f, 1f, UnitMode.Percentage, MonitorReference.None), filePath, type, width, height, qualityPercentage);
		}

		public static void CreateFromRawArea(RawArea rawArea, string filePath, ScreenShotFileType type, int width, int height, float qualityPercentage)
		{
			CreateFromRectangle(rawArea.ScreenRect, filePath, type, width, height, qualityPercentage);
		}

		public static void CreateFromRectangle(Rectangle rectangle, string filePath, ScreenShotFileType type, int width, int height, float qualityPercentage)
		{
			// Auto takes the extension without its dot and parses it ignoring case; for example,
			// "shot.JPG" becomes Jpeg, and an extension matching no name makes Enum.Parse throw.
			if(type == ScreenShotFileType.Auto)
				type = (ScreenShotFileType)Enum.Parse(typeof(ScreenShotFileType), Path.GetExtension(filePath).Substring(1), true);

			using(Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height))
			{
				using(Graphics g = Graphics.FromImage(bitmap))
				{
					// Copies from desktop coordinates at the rectangle's corner into the bitmap's
					// origin, using the bitmap's full size.
					g.CopyFromScreen(rectangle.Left, rectangle.Top, 0, 0, bitmap.Size, CopyPixelOperation.SourceCopy);
				}

				ImageCodecInfo codec = null;
				switch(type)
				{
					case ScreenShotFileType.Png:
						codec = GetEncoderInfo("image/png");
						break;
					case ScreenShotFileType.Jpeg:
						codec = GetEncoderInfo("image/jpeg");
						break;
					default:
						throw new InvalidOperationException("Unknown format.");
				}

				EncoderParameters encoderParams = new EncoderParameters(1);
				// Quality is scaled and clamped to 0..100; for example, 0.75 gives 75, and 1.2
				// gives 100.
				using(EncoderParameter param = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Min(100.0f, Math.Max(0.0f, qualityPercentage * 100f))))
				{
					encoderParams.Param[0] = param;

					// When either target dimension is zero or negative, the unscaled capture is
					// saved.
					Bitmap resizedBitmap = width > 0 && height > 0 ? ResizeImage(bitmap, width, height) : bitmap;
					// Creates the output folder first, so Save does not fail on a missing
					// directory.
					try
					{
						string directory = Path.GetDirectoryName(filePath);
						if(!string.IsNullOrEmpty(directory))
							Directory.CreateDirectory(directory);
						resizedBitmap.Save(filePath, codec, encoderParams);
					}
					finally
					{
						resizedBitmap.Dispose();
					}
				}
			}
		}

		private static ImageCodecInfo GetEncoderInfo(string mimeType)
		{
			int j;
			ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
			for(j = 0; j < encoders.Length; ++j)
			{
				if(encoders[j].MimeType == mimeType)
					return encoders[j];
			}
			return null;
		}

		private static Bitmap ResizeImage(Image image, int maxWidth, int maxHeight)
		{
			// The smaller ratio fits both limits; for example, 1920x1080 into 800x600 gives
			// min(0.4167, 0.5556) and produces 800x450 after truncation. Larger limits enlarge the
			// image.
			double widthRatio = (double)maxWidth / image.Width;
			double heightRatio = (double)maxHeight / image.Height;
			double scale = Math.Min(widthRatio, heightRatio);
			var newWidth = (int)(image.Width * scale);
			var newHeight = (int)(image.Height * scale);
			var destRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);
			var destImage = new Bitmap(newWidth, newHeight);

			// Keeps the source DPI so the saved file reports the same resolution.
			destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using(var graphics = Graphics.FromImage(destImage))
			{
				graphics.CompositingMode = CompositingMode.SourceCopy;
				graphics.CompositingQuality = CompositingQuality.HighQuality;
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

				using(var wrapMode = new ImageAttributes())
				{
					// Mirrored wrapping stops the bicubic filter from blending in blank pixels
					// along the image edges.
					wrapMode.SetWrapMode(WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
				}
			}

			return destImage;
		}
	}
}
