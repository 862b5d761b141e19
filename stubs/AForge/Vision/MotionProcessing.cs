// Stand-in for AForge.Vision.Motion's processings (package not served), written from GarmeVan's calls: each marks
// the motion found by the detector on the frame.
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Vision.Motion
{
	/// <summary>Colours every moving pixel.</summary>
	public class MotionAreaHighlighting : IMotionProcessing
	{
		public Color HighlightColor { get; set; } = Color.Red;

		public void ProcessFrame(Bitmap videoFrame, bool[,] motionFrame)
		{
			var pixels = Pixels.Read(videoFrame);
			for (int i = 0; i < pixels.Length; i++)
				if (motionFrame[i / videoFrame.Width, i % videoFrame.Width])
					pixels[i] = HighlightColor.ToArgb();
			Pixels.Write(videoFrame, pixels);
		}

		public void Reset() { }
	}

	/// <summary>Colours the moving pixels that touch a still pixel or the edge.</summary>
	public class MotionBorderHighlighting : IMotionProcessing
	{
		public Color HighlightColor { get; set; } = Color.Red;

		public void ProcessFrame(Bitmap videoFrame, bool[,] m)
		{
			int w = videoFrame.Width, h = videoFrame.Height;
			var pixels = Pixels.Read(videoFrame);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					if (m[y, x] && (x == 0 || y == 0 || x == w - 1 || y == h - 1 || !m[y, x - 1] || !m[y, x + 1] || !m[y - 1, x] || !m[y + 1, x]))
						pixels[y * w + x] = HighlightColor.ToArgb();
			Pixels.Write(videoFrame, pixels);
		}

		public void Reset() { }
	}

	/// <summary>Counts the connected moving objects at least MinObjectsWidth x MinObjectsHeight and frames each.</summary>
	public class BlobCountingObjectsProcessing : IMotionProcessing
	{
		public int MinObjectsWidth { get; set; } = 10;

		public int MinObjectsHeight { get; set; } = 10;

		public Color HighlightColor { get; set; } = Color.Red;

		public int ObjectsCount { get; private set; }

		public Rectangle[] ObjectRectangles { get; private set; } = new Rectangle[0];

		public void ProcessFrame(Bitmap videoFrame, bool[,] motionFrame)
		{
			int h = motionFrame.GetLength(0), w = motionFrame.GetLength(1);
			var seen = new bool[h, w];
			var found = new List<Rectangle>();
			var stack = new Stack<Point>();
			for (int y0 = 0; y0 < h; y0++)
				for (int x0 = 0; x0 < w; x0++)
				{
					if (!motionFrame[y0, x0] || seen[y0, x0])
						continue;
					int left = x0, right = x0, top = y0, bottom = y0;
					seen[y0, x0] = true;
					stack.Push(new Point(x0, y0));
					while (stack.Count > 0)
					{
						var p = stack.Pop();
						left = System.Math.Min(left, p.X); right = System.Math.Max(right, p.X);
						top = System.Math.Min(top, p.Y); bottom = System.Math.Max(bottom, p.Y);
						foreach (var n in new[] { new Point(p.X - 1, p.Y), new Point(p.X + 1, p.Y), new Point(p.X, p.Y - 1), new Point(p.X, p.Y + 1) })
							if (n.X >= 0 && n.Y >= 0 && n.X < w && n.Y < h && motionFrame[n.Y, n.X] && !seen[n.Y, n.X])
							{
								seen[n.Y, n.X] = true;
								stack.Push(n);
							}
					}
					if (right - left + 1 >= MinObjectsWidth && bottom - top + 1 >= MinObjectsHeight)
						found.Add(Rectangle.FromLTRB(left, top, right, bottom));
				}
			ObjectRectangles = found.ToArray();
			ObjectsCount = found.Count;
			if (found.Count == 0)
				return;
			using (var g = Graphics.FromImage(videoFrame))
			using (var pen = new Pen(HighlightColor))
				g.DrawRectangles(pen, ObjectRectangles);
		}

		public void Reset()
		{
			ObjectsCount = 0;
			ObjectRectangles = new Rectangle[0];
		}
	}

	/// <summary>Splits the frame into a grid and colours the cells whose share of moving pixels passes the threshold.</summary>
	public class GridMotionAreaProcessing : IMotionProcessing
	{
		private readonly int _gridWidth, _gridHeight;

		public GridMotionAreaProcessing(int gridWidth, int gridHeight)
		{
			_gridWidth = gridWidth;
			_gridHeight = gridHeight;
		}

		public float HighlightMotionGridThreshold { get; set; } = 0.15f;

		public Color HighlightColor { get; set; } = Color.Red;

		public void ProcessFrame(Bitmap videoFrame, bool[,] motionFrame)
		{
			int h = motionFrame.GetLength(0), w = motionFrame.GetLength(1);
			var count = new int[_gridHeight, _gridWidth];
			var total = new int[_gridHeight, _gridWidth];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int gy = y * _gridHeight / h, gx = x * _gridWidth / w;
					total[gy, gx]++;
					if (motionFrame[y, x])
						count[gy, gx]++;
				}
			var pixels = Pixels.Read(videoFrame);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int gy = y * _gridHeight / h, gx = x * _gridWidth / w;
					if ((x + y) % 2 == 0 && count[gy, gx] > HighlightMotionGridThreshold * total[gy, gx])
						pixels[y * w + x] = HighlightColor.ToArgb();
				}
			Pixels.Write(videoFrame, pixels);
		}

		public void Reset() { }
	}
}
