/*
 * Tracks a multi-key shortcut and provides bitmap helpers. Key-down and key-up events update a
 * pressed map. Once every listed key is down, activation fires once on a background task, and it
 * rearms only after a listed key is released. Each handler also reports whether the key event
 * should be swallowed, based on that key's filter. Device filtering compares against ids built by
 * DeviceHelper.GenerateDeviceId, and an empty list matches any device. The bitmap helpers tint an
 * image per channel, letterbox-resize it, and convert it to a WPF image through a PNG stream.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Colors;
using GarmeVan.Modules.Contracts.Input;
using System.Windows.Media.Imaging;

namespace GarmeVan.Modules.Input
{
	public class AdvancedShortcut : ShortcutBase
	{
		public AdvancedShortcut(string name, VirtualKeyFilter[] keys, string[] deviceIdentifiers, Keyboard keyboard)
			: base(name, keyboard)
		{
            this.keys = keys;
            // Every key starts unpressed, and Dictionary.Add throws if the same VirtualKey appears
            // twice in the filter array.
            foreach (var key in keys)
                this.keyDictionary.Add(key.VirtualKey, false);

			// A null list becomes empty, which MatchesDeviceId treats as matching every device.
			if (deviceIdentifiers == null)
				deviceIdentifiers = new string[0];

			this.deviceIdentifiers = deviceIdentifiers.Select(x => DeviceHelper.GenerateDeviceId(x)).ToArray();
        }

		public override VirtualKeyFilter[] Keys => this.keys;

		public override bool IsAdvanced => true;

		public override BaseKeyFilter KeyFilter => null;

		internal bool HasPressedKeysEatingRemaining()
		{
			// Each pressed key's filter is found with First, which always succeeds because the
			// dictionary was built from the same array.
			var pressedKeys = this.keyDictionary.Where(x => x.Value).Select(x => x.Key).ToArray();
			return pressedKeys.Any(key => this.Keys.First(filter => filter.VirtualKey == key).EatRemaining);
		}

		internal EatKeyResult HandleKeyUp(VirtualKey key)
		{
			if (!this.keyDictionary.ContainsKey(key))
				return EatKeyResult.DontEat;

            this.keyDictionary[key] = false;
			// Releasing any tracked key rearms the shortcut, so the next full press fires again.
			this.activationFired = false;

			// Keys outside this shortcut are never eaten; tracked keys follow their own filter's
			// Eat flag.
			return this.Keys.First(x => x.VirtualKey == key).Eat ? EatKeyResult.Eat : EatKeyResult.DontEat;
		}

		internal EatKeyResult HandleKeyDown(VirtualKey key)
		{
			if (!this.keyDictionary.ContainsKey(key))
				return EatKeyResult.DontEat;
            this.keyDictionary[key] = true;

            // Example with Ctrl+Shift+K: pressing Ctrl, then Shift, then K fires on K's down.
            // Auto-repeated K downs do not fire again, because activationFired is already set.
            if (this.KeysDown)
				this.FireActivated();

			return this.Keys.First(x => x.VirtualKey == key).Eat ? EatKeyResult.Eat : EatKeyResult.DontEat;
		}

		private bool KeysDown
		{
            get
            {
                // This stays false after firing until a key-up clears the flag.
                if (this.activationFired)
                    return false;

                return this.keyDictionary.All(x => x.Value);
            }
		}

		public override void FireActivated()
		{
			// The flag is set before the task starts, so a key-down that arrives while the
			// handlers run cannot fire a second time.
			this.activationFired = true;
			// The base handlers run on a thread-pool thread, so HandleKeyDown returns without
			// waiting for them.
			Task.Run(() => base.FireActivated());
		}

		public override string ToString() => $"Advanced Shortcut: {this.Name} ({string.Join("+", this.Keys.Select(x => x.VirtualKey.ToString()).ToArray())}";

		public override bool MatchesDeviceId(uint deviceId)
		{
			return this.deviceIdentifiers.Length == 0 || this.deviceIdentifiers.Any(x => deviceId == x);
		}

		/// <summary>
		/// The shortcut will only fire if the KeysDown are called before. (With this.activationFired it will not activate twice)
		/// </summary>
		private bool activationFired = false;
		readonly VirtualKeyFilter[] keys;
		readonly Dictionary<VirtualKey, bool> keyDictionary = new Dictionary<VirtualKey, bool> { };
		readonly uint[] deviceIdentifiers = new uint[0];

		public enum EatKeyResult
		{
			DontEat,
			Eat
		}
	}

    public static class BitmapExtensions
    {
        public static Bitmap Multiply(this Bitmap bitmap, RgbColor color)
        {
            byte r = color.Red;
            byte g = color.Green;
            byte b = color.Blue;
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            // The buffer spans stride times height, so any row padding is included.
            byte[] rgbValues = new byte[bmpData.Stride * bmpData.Height];
            Marshal.Copy(bmpData.Scan0, rgbValues, 0, rgbValues.Length);
            bitmap.UnlockBits(bmpData);
            // Each 4 bytes are treated as one pixel stored as blue, green, red, then a fourth byte
            // that is left unchanged.
            for (int i = 0; i < rgbValues.Length; i += 4)
            {
                rgbValues[i] = ScaleChannel(rgbValues[i], b);
                rgbValues[i + 1] = ScaleChannel(rgbValues[i + 1], g);
                rgbValues[i + 2] = ScaleChannel(rgbValues[i + 2], r);
            }

            Bitmap result = new Bitmap(bitmap.Width, bitmap.Height);
            bmpData = result.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            Marshal.Copy(rgbValues, 0, bmpData.Scan0, rgbValues.Length);
            result.UnlockBits(bmpData);

            return result;
        }

        public static Bitmap ResizeBitmap(this Bitmap bitmap, int newWidth, int newHeight)
        {
            // swap the width and height here to rotate the image with right code behind
            if (bitmap.Width < bitmap.Height)
            {
                (newHeight, newWidth) = (newWidth, newHeight);
            }

            var sourceX = 0;
            var sourceY = 0;
            int destX = 0;
            int destY = 0;
            float nPercentW;
            float nPercentH;
            // The smaller of the two scale factors is used so the whole image fits, and the other
            // axis is centred with padding. Example: 200x100 into 100x100 gives a width factor of
            // 0.5 and a height factor of 1.0. The ratio is 0.5 and destY is (100-50)/2 = 25, so
            // the image is drawn at 100x50 starting at (0,25).
            nPercentW = newWidth / (float)bitmap.Width;
            nPercentH = newHeight / (float)bitmap.Height;
            float ratio;

            if (nPercentH < nPercentW)
            {
                ratio = nPercentH;
                destX = System.Convert.ToInt16((newWidth - (bitmap.Width * ratio)) / 2);
            }
            else
            {
                ratio = nPercentW;
                destY = System.Convert.ToInt16((newHeight - (bitmap.Height * ratio)) / 2);
            }
            int destWidth = (int)(bitmap.Width * ratio);
            int destHeight = (int)(bitmap.Height * ratio);

            Bitmap resized = new Bitmap(newWidth, newHeight, bitmap.PixelFormat);
            resized.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            Graphics graphics = Graphics.FromImage(resized);
            try
            {
                // Clearing first leaves the padding bars transparent. SourceCopy then writes the
                // drawn pixels over them without blending.
                graphics.Clear(Color.Transparent);
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                // Nearest-neighbour sampling keeps hard pixel edges instead of blurring them.
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                graphics.DrawImage(bitmap,
                    new Rectangle(destX, destY, destWidth, destHeight),
                    new Rectangle(sourceX, sourceY, bitmap.Width, bitmap.Height),
                    GraphicsUnit.Pixel);
            }
            finally
            {
                // Only the Graphics object is disposed here; the caller owns the returned bitmap.
                graphics?.Dispose();
            }

            return resized;
        }

        public static BitmapImage ToImageSource(this Bitmap bitmap)
        {
            using MemoryStream ms = new MemoryStream();
            // PNG encoding keeps the alpha channel through the conversion.
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            // OnLoad makes EndInit read the whole stream, so the image stays usable after the
            // using statement disposes ms.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        internal static byte ScaleChannel(byte channel, byte factor)
        {
            // This equals channel times factor divided by 255. Example: channel 200 and factor 128
            // give about 100.4, which the cast truncates to 100. A factor of 255 leaves the
            // channel unchanged.
            double value = (double)channel / 255 * factor / 255 * 255;
            return (byte)(value > 255 ? 255 : value);
        }

    }
}
