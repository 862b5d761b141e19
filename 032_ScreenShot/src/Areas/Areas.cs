/*
 * Describes screen regions as two corner points, in pixels or as fractions, tied to a monitor.
 * Unit2D.ToPixels resolves a point to absolute desktop pixels using the monitor's display-settings
 * position and resolution. When no single monitor applies, it uses the bounding box of all
 * monitors. RawArea derives its pixel size and screen rectangle from its two resolved corners.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenShot.Areas
{
	public enum UnitMode
	{
		Pixel,
		Percentage
	}

	public enum MonitorReference
	{
		/// <summary>
		/// None and All share -1 and mean the union of every monitor; First to Sixth equal
		/// positions in Screen.AllScreens.
		/// </summary>
		None = -1,
		All = None,
		Primary = -2,

		First = 0,
		Second = 1,
		Third = 2,
		Fourth = 3,
		Fifth = 4,
		Sixth = 5
	}

	public struct RawArea
	{
		public Unit2D TopLeft, BottomRight;

		public RawArea(float left, float top, float width, float height, UnitMode mode, MonitorReference monitorReference)
		{
			TopLeft = new Unit2D(left, top, mode, monitorReference);
			// Stores the far corner rather than the size, so width 1 from left 0 puts the right
			// edge at 1, the monitor's far side.
			BottomRight = new Unit2D(left + width, top + height, mode, monitorReference);
		}

		public Size SizeInPixels
		{
			get
			{
				Unit2D topLeftPx = TopLeft.ToPixels(false);
				Unit2D bottomRightPx = BottomRight.ToPixels(false);
				// Each corner is truncated before subtracting; for example, a monitor at x 1920
				// and 1920 wide resolves to 1920 and 3840, giving width 1920.
				return new Size((int)bottomRightPx.X - (int)topLeftPx.X, (int)bottomRightPx.Y - (int)topLeftPx.Y);
			}
		}

		public Rectangle ScreenRect
		{
			get
			{
				Unit2D topLeftPx = TopLeft.ToPixels(false);
				Size sizePx = SizeInPixels;
				return new Rectangle((int)topLeftPx.X, (int)topLeftPx.Y, sizePx.Width, sizePx.Height);
			}
		}
	}

	public struct Unit2D
	{
		public UnitMode UnitMode;
		public MonitorReference MonitorReference;
		public float X, Y;

		public Unit2D(float x, float y, UnitMode unitMode, MonitorReference monitorReference)
		{
			X = x;
			Y = y;
			UnitMode = unitMode;
			MonitorReference = monitorReference;
		}

		public Unit2D ToPixels(bool relative = false)
		{
			Screen screen = null;
			if(MonitorReference == MonitorReference.Primary)
				screen = Screen.PrimaryScreen;
			else if(MonitorReference != MonitorReference.None)
			{
				int index = (int)MonitorReference;
				// An index past the monitor count leaves screen null, which falls back to the
				// all-monitor bounding box or to the unchanged pixel point.
				if(index < Screen.AllScreens.Length)
					screen = Screen.AllScreens[index];
			}

			if(UnitMode == UnitMode.Pixel)
			{
				if(screen == null)
					return this;
				else if(relative)
					return new Unit2D(X, Y, UnitMode.Pixel, MonitorReference.None);
				return new Unit2D(X + screen.Bounds.Left, Y + screen.Bounds.Top, UnitMode.Pixel, MonitorReference.None);
			}

			// Extreme starting values let the first monitor's edges win the Min/Max comparisons.
			int left = int.MaxValue;
			int right = int.MinValue;
			int top = int.MaxValue;
			int bottom = int.MinValue;
			
			if(screen != null)
			{
				GetScreenPosition(screen, out left, out right, out top, out bottom);
			}
			else
			{
				foreach(var screenIter in Screen.AllScreens)
				{
					GetScreenPosition(screenIter, out var leftIter, out var rightIter, out var topIter, out var bottomIter);

					left = Math.Min(left, leftIter);
					right = Math.Max(right, rightIter);
					top = Math.Min(top, topIter);
					bottom = Math.Max(bottom, bottomIter);

				}
			}

			if(relative)
			{
				// Relative results scale only by the region's size; for example, X 0.5 on a
				// 1920-wide region gives 960.
				return new Unit2D((right - left) * X, (bottom - top) * Y, UnitMode.Pixel, MonitorReference.None);
			}
		
			// Absolute results add the region's origin; for example, X 0.5 on a monitor at 1920
			// that is 1920 wide gives 2880.
			return new Unit2D(left + (right - left) * X, top + (bottom - top) * Y, UnitMode.Pixel, MonitorReference.None);
		}

		static private void GetScreenPosition(Screen screen, out int left, out int right, out int top, out int bottom)
		{
			// The edges come from the display-settings position and resolution, not from
			// Screen.Bounds.
			User32Api.DEVMODE devMode = User32Api.EnumDisplaySettings(screen.DeviceName);
			left = devMode.dmPositionX;
			top = devMode.dmPositionY;
			right = left + devMode.dmPelsWidth;
			bottom = top + devMode.dmPelsHeight;
		}

		public override string ToString()
		{
			// Fractions are shown as truncated percentages; for example, 0.555 prints as 55%.
			if(UnitMode == UnitMode.Percentage)
				return string.Format("X: {0}%, Y: {1}% Monitor: {2}", (int)(X * 100.0f), (int)(Y * 100.0f), MonitorReference);
			return string.Format("X: {0}, Y: {1} Monitor: {2}", X, Y, MonitorReference);
		}
	}
}
