/*
 * Describes how to launch a process: executable path, arguments, verb, working directory, an
 * optional UWP package name, and flags for shell execution, child-process start and output
 * reporting. All values are stored unchecked.
 */
using System;

namespace GarmeVan.Configuration
{
	public class ProcessConfig
	{
		private String arguments;
		private String filePath;
		/// <summary>
		/// Both report flags start false, as the constructor leaves them unset.
		/// </summary>
		private Boolean reportStandardError;
		private Boolean reportStandardOut;
		private Boolean startAsChildProcess;
		private Boolean useShellExecute;
		/// <summary>
		/// Null unless assigned. Nothing here relates it to FilePath.
		/// </summary>
		private String uwpFullPackageName;
		private String verb;
		private String workingDirectory;

		/// <summary>
		/// Only StartAsChildProcess defaults to true. All string fields start null and the other
		/// flags start false.
		/// </summary>
		public ProcessConfig() : base()
		{
			this.StartAsChildProcess = true;
		}

		public String Arguments
		{
			get
			{
				return this.arguments;
			}
			set
			{
				this.arguments = value;
			}
		}
		public String FilePath
		{
			get
			{
				return this.filePath;
			}
			set
			{
				this.filePath = value;
			}
		}
		public Boolean ReportStandardError
		{
			get
			{
				return this.reportStandardError;
			}
			set
			{
				this.reportStandardError = value;
			}
		}
		public Boolean ReportStandardOut
		{
			get
			{
				return this.reportStandardOut;
			}
			set
			{
				this.reportStandardOut = value;
			}
		}
		public Boolean StartAsChildProcess
		{
			get
			{
				return this.startAsChildProcess;
			}
			set
			{
				this.startAsChildProcess = value;
			}
		}
		public Boolean UseShellExecute
		{
			get
			{
				return this.useShellExecute;
			}
			set
			{
				this.useShellExecute = value;
			}
		}
		public String UwpFullPackageName
		{
			get
			{
				return this.uwpFullPackageName;
			}
			set
			{
				this.uwpFullPackageName = value;
			}
		}
		public String Verb
		{
			get
			{
				return this.verb;
			}
			set
			{
				this.verb = value;
			}
		}
		public String WorkingDirectory
		{
			get
			{
				return this.workingDirectory;
			}
			set
			{
				this.workingDirectory = value;
			}
		}
	}

}
