using JsonRPC;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.FileSystem;
using GarmeVan.WPF;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Vanara.PInvoke;
using static NativeWin32.NativeMethods;

namespace GarmeVan.Modules.FileSystem
{
	public class FileIcon : IFileIcon, IDisposable
	{
		private readonly IEnvironment environment;

		public FileIcon(IEnvironment environment) => this.environment = environment;

		public void Dispose()
		{
		}

		public Task<string> GetDataUriAsync(string filePath, IconExtractionSettings settings) => Task.Run(() => GetDataUri(filePath, settings));

		public string GetDataUri(string filePath, IconExtractionSettings settings)
		{
			// Check if the thumbnail of the given file is available and take it
			if (UseFileThumbnail(filePath, settings, out var image))
				return image?.ToDataUri();

			// Try to find a specific designed icon to the file extensions
			if (GetGarmeVanIconByExtension(filePath, settings, out image))
				return image?.ToDataUri();

			return null;
		}

		private static bool ShellQueryString(ShlwApi.ASSOCSTR assocStr, string value, out string result)
		{
			result = null;
			uint bufferSize = 0;
			if (ShlwApi.AssocQueryString(ShlwApi.ASSOCF.ASSOCF_NONE, assocStr, value, null, null, ref bufferSize) != 1)
				return false;

			StringBuilder stringBuilder = new StringBuilder((int)bufferSize);
			if (ShlwApi.AssocQueryString(ShlwApi.ASSOCF.ASSOCF_NONE, assocStr, value, null, stringBuilder, ref bufferSize) != 0)
				return false;

			result = stringBuilder.ToString();
			return true;
		}

		/// <summary>
		/// Returns true if the file is an image and a thumbnail of it could be created.
		/// </summary>
		private static bool UseFileThumbnail(string file, IconExtractionSettings settings, out DataUriSource? image)
		{
			image = null;
			if (!settings.UseThumbnailWhenAvailable)
				return false;

			try
			{
				if (!MimeMapping.GetMimeMapping(file).StartsWith("image"))
					return false;

				using (var original = Image.FromFile(file))
				{
					var width = original.Width;
					var height = original.Height;
					if (width > height)
					{
						height = (int)(height * ((double)settings.PreferedSize / width));
						width = settings.PreferedSize;
					}
					else
					{
						width = (int)(width * ((double)settings.PreferedSize / height));
						height = settings.PreferedSize;
					}
					image = (DataUriSource)original.GetThumbnailImage(width, height, () => false, IntPtr.Zero);
				}
			}
			catch
			{
				// Sometimes thumbnail creation does not work.
				// In this case we try the other options as well.
			}

			return image is not null;
		}

		private bool GetGarmeVanIconByExtension(string file, IconExtractionSettings settings, out DataUriSource? image)
		{
			if (Path.HasExtension(file))
			{
				// Replace dot (e.g. .epub -> epub)
				string extension = Path.GetExtension(file);
				string extensionWithoutDot = String.IsNullOrEmpty(extension) ? extension : extension.Substring(1);

				if ((settings.GarmeVanExtensions?.Contains(extensionWithoutDot) ?? false) &&
					(FindIconForExtension(extension, settings, out image) ||
					ExtractFromExecutable(new IconSource(Assembly.GetEntryAssembly()!.Location, 0), settings.PreferedSize, out image)))
					return true;

				// Look up the shell's default icon for the extension
				if (GetShellIcon(extension, file, settings, out image))
					return true;

				// Fall back to the css file class for css
				if (extensionWithoutDot == "css")
					if (GetShellIcon("cssfile", file, settings, out image))
						return true;
			}

			if (ExtractFromExecutable(new IconSource(file, 0), settings.PreferedSize, out image))
				return true;

			return GetShellIcon(StringResolver.GetString(-1889607941), file, settings, out image);
		}

		private bool GetShellIcon(string name, string file, IconExtractionSettings settings, out DataUriSource? image)
		{
			image = null;
			if (!ShellQueryString(ShlwApi.ASSOCSTR.ASSOCSTR_DEFAULTICON, name, out var defaultIcon))
				return false;

			// Give specific icon path
			if (FindIconForExtension(name, settings, out image))
				return true;

			if (ExtractFromExecutable(new IconSource(defaultIcon!, file), settings.PreferedSize, out image))
				return true;

			return false;
		}

		private bool FindIconForExtension(string extension, IconExtractionSettings settings, out DataUriSource? image)
		{
			string settingsFolder = environment.Expand("%SETTINGSFOLDER%", null);
			string imagePath = Path.Combine(settingsFolder, extension.Trim('.') + ".svg");

			// SVG (Vector graphic)
			if (System.IO.File.Exists(imagePath))
			{
				image = (DataUriSource)SvgHelper.Load(imagePath);
				return true;
			}

			// ICO
			imagePath = Path.Combine(settingsFolder, extension.Trim('.') + ".ico");
			if (System.IO.File.Exists(imagePath) && ExtractFromIco(imagePath, settings.PreferedSize, out image))
				return true;

			// No image
			image = null;
			return false;
		}

		private static bool ExtractFromExecutable(IconSource fileAndIndex, int size, out DataUriSource? image)
		{
			return ExtractFromExecutableLibrary(fileAndIndex, size, out image) ||
				ExtractFromExecutableStream(fileAndIndex, size, out image);
		}

		private static bool ExtractFromExecutableStream(IconSource fileAndIndex, int size, out DataUriSource? image)
		{
			image = null;
			if (!System.IO.File.Exists(fileAndIndex.FileName))
				return false;

			try
			{
				FileInfo fileInfo = new(fileAndIndex.FileName);
				if (fileInfo.Length == 0)
					return false;

				using Icon? icon = Icon.ExtractAssociatedIcon(fileAndIndex.FileName);
				if (icon == null)
					return false;

				image = (DataUriSource)ExtractImageFromIconAsImage(icon, size);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static Image ExtractImageFromIconAsImage(Icon icon, int size)
		{
			using Bitmap bitmap = icon.ToBitmap();
			bitmap.MakeTransparent();
			return new Bitmap(bitmap, size, size);
		}

		private static bool ExtractFromIco(string icoFile, int size, out DataUriSource? image)
		{
			image = null;
			if (!System.IO.File.Exists(icoFile))
				return false;

			try
			{
				FileInfo fileInfo = new(icoFile);
				if (fileInfo.Length == 0)
					return false;

				using Icon icon = new(icoFile);

				image = (DataUriSource)ExtractImageFromIconAsImage(icon, size);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool ExtractFromExecutableLibrary(IconSource fileAndIndex, int size, out DataUriSource? image)
		{
			image = null;
			if (!System.IO.File.Exists(fileAndIndex.FileName))
				return false;

			FileInfo fileInfo = new(fileAndIndex.FileName);
			if (fileInfo.Length == 0)
				return false;

			IntPtr[] handles = new IntPtr[] { IntPtr.Zero };
			IntPtr[] handlesLarge = new IntPtr[] { IntPtr.Zero };

			uint result = PrivateExtractIcons(fileAndIndex.FileName, fileAndIndex.IconIndex, size, size, handles, handlesLarge, 1, 0);
			if (result == UInt32.MaxValue)
				return false;
			try
			{
				if (result == 0)
					return false;
				Bitmap bitmap = Bitmap.FromHicon(handles[0]);

				bitmap.MakeTransparent();
				image = (DataUriSource)bitmap;

				return true;
			}
			finally
			{
				if (handles[0] != IntPtr.Zero)
					new Vanara.PInvoke.User32.SafeHICON(handles[0]).Dispose();
			}
		}

		/// <summary>
		/// A struct containing a path and a integer
		/// </summary>
		private readonly struct IconSource
		{
			private readonly string fileName;
			private readonly int iconIndex;

			/// <summary>
			/// Creates a IconSource from a path. The file and index are given within the path.
			/// Here the path may contain a file name and an optional index which is separated by a comma. (C:\a.exe, 3)
			/// </summary>
			public IconSource(string path, string additionalPath)
			{
				// May contain folder+filename,index
				string[] parts = path.Split(new char[] { ',' });
				if (parts.Length == 0)
					throw new ArgumentException();
				fileName = parts[0].Trim('"');

				if (fileName.StartsWith("@"))
				{
					StringBuilder output = new StringBuilder(1024);
					var result = ShlwApi.SHLoadIndirectString(this.fileName, output, (uint)output.Capacity, IntPtr.Zero);
					if (result == 0)
						fileName = output.ToString();
				}

				// %1 as placeholder for additional file (e.g. if extension in HKCR is used instead for .css)
				// e.g "C:\Windows\system32\imageres.dll,3"
				fileName = fileName.Replace("%1", additionalPath);

				if (parts.Length > 1 && Int32.TryParse(parts[1], out int index))
					iconIndex = index;
				else
					iconIndex = 0;
			}

			/// <summary>
			/// Creates a IconSource from the path and a seperate index
			/// </summary>
			public IconSource(string path, int index)
			{
				fileName = path;
				iconIndex = index;
			}

			/// <summary>
			/// The file name portion of a IconSource
			/// </summary>
			public string FileName => fileName;

			/// <summary>
			/// The index into a file of an icon
			/// </summary>
			public int IconIndex => iconIndex;
		}
	}
}
