namespace GarmeVan.Common.Contracts.Service
{
	public class StartElevatedProcessData
	{
		private string? mFilePath;

		/// <summary>
		/// The arguments to launch the process with.
		/// </summary>
		private string? mArguments;

		/// <summary>
		/// The working directory of the process. Optional. May be null.
		/// </summary>
		private string? mWorkingDirectory;

		/// <summary>
		/// Whether to show a window.
		/// </summary>
		private bool mVisible = true;

		/// <summary>
		/// Whether to launch with UI-access.
		/// </summary>
		private bool mUiAccess = false;

		private bool mChildProcess = false;

		public StartElevatedProcessData()
		{
		}

		/// <summary>
		/// The path to the file to launch.
		/// </summary>
		public string? FilePath
		{
			get
			{
				return mFilePath;
			}

			set
			{
				mFilePath = value;
			}
		}

		/// <summary>
		/// The arguments to launch the process with.
		/// </summary>
		public string? Arguments
		{
			get
			{
				return mArguments;
			}

			set
			{
				mArguments = value;
			}
		}

		/// <summary>
		/// The working directory of the process. Optional. May be null.
		/// </summary>
		public string? WorkingDirectory
		{
			get
			{
				return mWorkingDirectory;
			}

			set
			{
				mWorkingDirectory = value;
			}
		}

		/// <summary>
		/// Whether to show a window.
		/// </summary>
		public bool Visible
		{
			get
			{
				return mVisible;
			}

			set
			{
				mVisible = value;
			}
		}

		/// <summary>
		/// Whether to launch with UI-access.
		/// </summary>
		public bool UiAccess
		{
			get
			{
				return mUiAccess;
			}

			set
			{
				mUiAccess = value;
			}
		}

		public bool ChildProcess
		{
			get
			{
				return mChildProcess;
			}

			set
			{
				mChildProcess = value;
			}
		}
	}
}
