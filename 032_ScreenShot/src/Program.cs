/*
 * Captures one monitor to an image file, or with a single argument writes a text report of every
 * monitor. With eleven arguments, Main parses the format, a quality word, the normal and reduced
 * sizes, an output directory, two file paths, an info file name and a screen index. It builds a
 * whole-monitor percentage area and passes it to Screenshots.CreateFromRawArea once, or twice when
 * a reduced copy is wanted. It then writes the monitor's pixel size to the info file. Return codes
 * are 0 for success, -2 for a wrong argument count, -1 for a bad screen index, and 1 for an empty
 * info name or any exception in the capture.
 */
using ScreenShot.Areas;
using ScreenShot.Screenshots;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ScreenShot
{
	class Program
	{
		static int Main(string[] args)
		{
			if(args.Length == 1)
			{
				WriteMonitorInfos(args[0]);
				return 0;
			}
			else if(args.Length != 11)
			{
				return -2;
			}

			// Parse args
			ScreenShotFileType type = ScreenShotFileType.Jpeg;
			// An unrecognised format word leaves the default Jpeg, so only "png" changes it.
			if(string.Equals(args[0], "jpg", StringComparison.OrdinalIgnoreCase))
				type = ScreenShotFileType.Jpeg;
			else if(string.Equals(args[0], "png", StringComparison.OrdinalIgnoreCase))
				type = ScreenShotFileType.Png;

			// Quality
			string qualityString = args[1];
			// An unrecognised quality word keeps 0.75, the same as "normal"; the spelling
			// "losless" is the one matched.
			float quality = 0.75f;
			if(string.Equals(qualityString, "low", StringComparison.OrdinalIgnoreCase))
				quality = 0.5f;
			else if (string.Equals(qualityString, "normal", StringComparison.OrdinalIgnoreCase))
				quality = 0.75f;
			else if(string.Equals(qualityString, "high", StringComparison.OrdinalIgnoreCase))
				quality = 0.8f;
			else if (string.Equals(qualityString, "losless", StringComparison.OrdinalIgnoreCase))
				quality = 1f;

			// These parses run before the try block, so their exceptions are not turned into
			// return code 1.
			int normalWidth = int.Parse(args[2]);
			int normalHeight = int.Parse(args[3]);
			int reducedWidth = int.Parse(args[4]);
			int reducedHeight = int.Parse(args[5]);
			// Both reduced sizes must be positive; for example, 0x300 skips the second file and
			// leaves args[8] unused.
			bool generateReducedSize = reducedWidth > 0 && reducedHeight > 0;
			string directory = args[6];
			string[] filePaths = new string[] { args[7], args[8] };
			string infoFileName = args[9];
			int screenIndex = int.Parse(args[10]);

			if(infoFileName == "")
				return 1;

			// Do
			try
			{
				if(!Directory.Exists(directory))
					Directory.CreateDirectory(directory);

				MonitorReference monitorRef;
				// Maps indexes 0 to 5 onto MonitorReference values, which equal Screen.AllScreens
				// positions; any other index returns -1.
				switch(screenIndex)
				{
					case 0: monitorRef = MonitorReference.First; break;
					case 1: monitorRef = MonitorReference.Second; break;
					case 2: monitorRef = MonitorReference.Third; break;
					case 3: monitorRef = MonitorReference.Fourth; break;
					case 4: monitorRef = MonitorReference.Fifth; break;
					case 5: monitorRef = MonitorReference.Sixth; break;
					default: return -1;
				}

				// Also rejects indexes past the connected monitor count, so index 2 with two
				// monitors returns -1.
				if(screenIndex >= Screen.AllScreens.Length)
					return -1;

				// Origin 0,0 and extent 1,1 in percentage units cover the chosen monitor
				// completely.
				RawArea screenArea = new RawArea(0f, 0f, 1f, 1f, UnitMode.Percentage, monitorRef);

				// Each call grabs the screen anew, so the normal and reduced files come from two
				// separate captures.
				Screenshots.Screenshots.CreateFromRawArea(screenArea, filePaths[0], type, normalWidth, normalHeight, quality);
				if(generateReducedSize)
					Screenshots.Screenshots.CreateFromRawArea(screenArea, filePaths[1], type, reducedWidth, reducedHeight, quality);

				// This is the monitor's own pixel size from its display settings, not the resized
				// output size.
				Size size = screenArea.SizeInPixels;
				// Errors while writing the info file are swallowed, so Main still returns 0 after
				// a successful capture.
				TryWriteInfoFile(infoFileName, size);
			}
			catch(Exception)
			{
				return 1;
			}

			return 0;
		}

		private static void WriteMonitorInfos(string fileName)
		{
			// Collects the whole report in memory and writes the file once at the end; XmlConvert
			// gives culture-independent numbers and lowercase true/false.
			using(StringWriter stream = new StringWriter())
			{
				foreach(var screen in Screen.AllScreens)
				{
					stream.WriteLine("Device Name: \t" + screen.DeviceName);
					stream.WriteLine("BitsPerPixel: \t" + XmlConvert.ToString(screen.BitsPerPixel));
					stream.WriteLine("Bounds: \t\t" + screen.Bounds.ToString());
					stream.WriteLine("Primary: \t\t" + XmlConvert.ToString(screen.Primary));
					stream.WriteLine("Working Area: \t" + screen.WorkingArea.ToString());
					var devMode = User32Api.EnumDisplaySettings(screen.DeviceName);
					// The "Real" lines come from the display settings, while "Virtual Resolution"
					// comes from Screen.Bounds, so the two can be compared.
					stream.WriteLine("Real Resolution: " + XmlConvert.ToString(devMode.dmPelsWidth) + "x" + XmlConvert.ToString(devMode.dmPelsHeight));
					stream.WriteLine("Real Position: " + XmlConvert.ToString(devMode.dmPositionX) + " x " + XmlConvert.ToString(devMode.dmPositionY));
					stream.WriteLine("Frequency: " + XmlConvert.ToString(devMode.dmDisplayFrequency));
					stream.WriteLine("Virtual Resolution: " + XmlConvert.ToString(screen.Bounds.Width) + "x" + XmlConvert.ToString(screen.Bounds.Height));
				}

				File.WriteAllText(fileName, stream.ToString());
			}
		}

		private static void PrintScreenMetric()
		{
			// The counter advances once per screen, so area n is resolved against
			// Screen.AllScreens[n].
			MonitorReference index = MonitorReference.First;
			foreach(var screen in Screen.AllScreens)
			{
				Console.WriteLine("Device Name: \t" + screen.DeviceName);
				Console.WriteLine("BitsPerPixel: \t" + screen.BitsPerPixel.ToString());
				Console.WriteLine("Bounds: \t\t" + screen.Bounds.ToString());
				Console.WriteLine("Primary: \t\t" + screen.Primary.ToString());
				Console.WriteLine("Working Area: \t" + screen.WorkingArea.ToString());
				var devMode = User32Api.EnumDisplaySettings(screen.DeviceName);
				Console.WriteLine(string.Format("Real Resolution: {0}x{1}", devMode.dmPelsWidth, devMode.dmPelsHeight));
				Console.WriteLine(string.Format("Real Position: {0}x{1}", devMode.dmPositionX, devMode.dmPositionY));
				Console.WriteLine(string.Format("Virtual Resolution: {0}x{1}", screen.Bounds.Width, screen.Bounds.Height));
				RawArea area = new RawArea(0f, 0f, 1f, 1f, UnitMode.Percentage, index);
				Console.WriteLine(string.Format("Area {0}: {1}", index, area.ScreenRect));
				index++;
				Console.WriteLine("============================================================");
			}
		}

		private static void TryWriteInfoFile(string fullfileName, Size size)
		{
			try
			{
				string data = string.Format("{0} {1}", size.Width, size.Height);
				// Writes "width height" text, for example "1920 1080", in UTF-16; any failure is
				// ignored.
				File.WriteAllText(fullfileName, data, Encoding.Unicode);
			}
			catch(Exception)
			{ }
		}
	}
}
