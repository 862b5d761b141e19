using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;

using Vanara.PInvoke;

namespace GarmeVan.Modules.Contracts.Windows
{
	/// <summary>
	/// Helper methods for <see cref="WindowFilter"/>s.
	/// </summary>
	public static class WindowFilterExtension
	{
		/// <summary>
		/// Returns <see langword="true"/> when <paramref name="window"/> matches all
		/// requirements from <paramref name="that"/>.
		/// </summary>
		/// <param name="that">The filter.</param>
		/// <param name="window">The window that will be checked.</param>
		/// <param name="childWindowEnumerator">
		/// The child window enumerator that will be used to get child windows.
		/// </param>
		public static bool IsMatching(this WindowFilter that, IWindow window, IChildWindowEnumerator childWindowEnumerator)
		{
			if (that.IgnoreGarmeVanWindows && window.BelongsGarmeVan) { return false; }

			if (that.ClassTextScanner != null)
			{
				if (window.Class == null) { return false; }
				if (!that.ClassTextScanner.IsMatch(window.Class)) { return false; }
			}

			if (that.TagScanner != null)
			{
				if (window.Tag == null) { return false; }
				if (!that.TagScanner.IsMatch(window.Tag)) { return false; }
			}

			if (that.ControlId != null)
			{
				long controlId = User32.GetDlgCtrlID(window.Hwnd);
				if (controlId != that.ControlId.Value) { return false; }
			}

			if (that.ApplicationScanner != null)
			{
				var application = window.Application;
				if (application == null) { return false; }

				if (!that.ApplicationScanner.IsMatch(application.Name)) { return false; }

				if (that.UseApplicationMainWindow && (application.MainWindow != window)) return false;
			}

			if ((that.Handle != default) && (that.Handle != window.Handle)) { return false; }

			if (that.ModuleTextScanner != null)
			{
				if (window.ModulePath == null) { return false; }
				if (!that.ModuleTextScanner.IsMatch(window.ModulePath)) { return false; }
			}

			if (that.TitleTextScanner != null)
			{
				if (window.Title == null) { return false; }
				if (!that.TitleTextScanner.IsMatch(window.Title)) { return false; }
			}

			if (!that.ChildWindows.IsMatching(window, childWindowEnumerator)) { return false; }

			return true;
		}
	}
}
