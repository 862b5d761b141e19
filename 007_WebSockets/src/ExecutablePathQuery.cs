/*
 * Builds a ComponentInfo command that describes the executable behind a query. The query is either
 * a COM ProgID, resolved through CLSID server keys read via ILocalSettings, or a path whose
 * environment references are expanded. GetData strips arguments and quotes from the resolved
 * string. When that file exists, it attaches the file's name, size, write time, manifest, version
 * and, where it applies, architecture. The command completes once an empty result comes back.
 */
using System;
using System.IO;
using Microsoft;
using Dralevio.Common;
using Dralevio.Common.FileSystem;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common;
using GarmeVan.Remote.Client;
using Dralevio.Longinus.Client.Net.WebSockets;
using FileInfo = System.IO.FileInfo;

internal sealed class ExecutablePathQuery : ClientCommandBase
{
	public const string NameConstant = "ComponentInfo";

	// Path prefixes for ILocalSettings: the hive, then the classes root below it.
	private static class Registry
	{
		public static class Local { public const string Key = "LocalMachine"; }

		public static class Root { public const string Key = @"\SOFTWARE\Classes\"; }
	}

	private readonly string query;
	private readonly e_SoftwareQueryType queryType;
	private readonly IEnvironmentDescription environmentDescription;
	private readonly ILocalSettings localSettings;

	/// <summary>
	/// localSettings is read only for ProgID queries.
	/// </summary>
	public ExecutablePathQuery(string query, e_SoftwareQueryType queryType, IEnvironmentDescription environmentDescription, ILocalSettings localSettings) :
		base(NameConstant, 1)
	{
		Requires.NotNull(environmentDescription, nameof(environmentDescription));
		Requires.NotNullOrEmpty(query, nameof(query));

		this.environmentDescription = environmentDescription;
		this.localSettings = localSettings;
		this.query = query;
		this.queryType = queryType;
	}

	public override ClientCommandData GetData()
	{
		var componentInfo = new ComponentInfo {
			ResolveByProgId = this.queryType == e_SoftwareQueryType.ByComProgID,
			Key = this.query
		};
		var is32Bit = false;
		string expandedQuery;
		try
		{
			expandedQuery = this.queryType == e_SoftwareQueryType.ByComProgID
				? this.ResolveProgIdPath(out is32Bit)
				: this.environmentDescription.ExpandPath(this.query);
		}
		catch (Exception e)
		{
			throw new k_ClientCommandException(this.Name, 1, "Can't resolve query.", false, e);
		}

		// A null result, such as a ProgID without a CLSID, skips file inspection, and the command
		// still goes out with just the key and the ProgID flag.
		if (!String.IsNullOrEmpty(expandedQuery))
		{
			// Only the first '-' or '/' is examined, and the string is cut just before the space
			// or tab in front of it: "C:\a\b.exe" -Embedding becomes "C:\a\b.exe", and the trim
			// below then yields C:\a\b.exe.
			var parameterIndex = expandedQuery.IndexOfAny(new[] { '-', '/' });
			if (parameterIndex > 0)
			{
				if (expandedQuery[parameterIndex - 1] == ' ' || expandedQuery[parameterIndex - 1] == '\t')
					expandedQuery = expandedQuery.Substring(0, parameterIndex - 1);
			}

			expandedQuery = expandedQuery.Trim('"', '\'', ' ', '\t');

			var fileInfo = new FileInfo(expandedQuery);
			if (fileInfo.Exists)
			{
				var mask = e_FilePropertyMask.Name |
					e_FilePropertyMask.Size |
					e_FilePropertyMask.LastWriteTime |
					e_FilePropertyMask.Manifest |
					e_FilePropertyMask.VersionInfo;
				// Architecture is read from the file only when the path came from the native
				// registry view and the OS isn't x86; a path found under Wow6432Node is forced to
				// X86 after loading instead.
				if (!is32Bit && this.environmentDescription.OperatingSystem.Architecture != e_ProcessorArchitecture.X86)
					mask |= e_FilePropertyMask.Architecture;

				var localFilePropertyProvider = new k_LocalFilePropertyProvider(new FileOpener());
				var fileInformation = new k_FileInfo();

				localFilePropertyProvider.Load(fileInformation, new r_FileSystemItem(fileInfo), mask);
				if (is32Bit)
					fileInformation.Architecture = e_ProcessorArchitecture.X86;

				componentInfo.File = SerializableFileInfo.FromFileInfo(fileInformation);
			}
		}

		return new ClientCommandData(this.Name, componentInfo);
	}

	public override Type GetResultType()
	{
		return typeof(EmptyClientCommandResult);
	}

	public override void ProcessResult(ClientCommandResult result)
	{
		Requires.NotNull(result, nameof(result));

		// The cast throws InvalidCastException for any other result type, so a mismatched reply
		// never marks the command completed.
		_ = (EmptyClientCommandResult)result;

		this.SetCompleted(true);
	}

	/// <summary>
	/// Returns the path lowercased. If the Windows directory in it is followed directly by
	/// \sysnative, \syswow64, \syswow32 or any name starting \system, nothing else changes.
	/// Otherwise every occurrence of the Windows directory becomes the system directory, so
	/// &lt;windows&gt;\app\x.dll turns into &lt;system&gt;\app\x.dll.
	/// </summary>
	private static string AdjustSystemDirectory(IEnvironmentDescription environmentDescription, string path)
	{
		path = path.ToLower();

		var windowsDirectory = environmentDescription.WindowsDirectory;
		windowsDirectory = windowsDirectory.ToLower();
		var directoryIndex = path.IndexOf(windowsDirectory, StringComparison.InvariantCultureIgnoreCase);
		if (directoryIndex != -1)
		{
			var subDirectoryIndex = directoryIndex + windowsDirectory.Length;

			if (path.IndexOf(@"\sysnative", StringComparison.InvariantCultureIgnoreCase) == subDirectoryIndex ||
				path.IndexOf(@"\syswow64", StringComparison.InvariantCultureIgnoreCase) == subDirectoryIndex ||
				path.IndexOf(@"\syswow32", StringComparison.InvariantCultureIgnoreCase) == subDirectoryIndex ||
				path.IndexOf(@"\system32", StringComparison.InvariantCultureIgnoreCase) == subDirectoryIndex ||
				path.IndexOf(@"\system", StringComparison.InvariantCultureIgnoreCase) == subDirectoryIndex)
				return path;

			var systemDirectory = environmentDescription.SystemDirectory;
			systemDirectory = systemDirectory.ToLower();
			return path.Replace(windowsDirectory, systemDirectory);
		}

		return path;
	}

	private string ReadClassId()
	{
		var clsid = this.localSettings.ReadString(Registry.Local.Key + Registry.Root.Key + this.query + @"\CLSID", null);
		if (clsid == null)
			return null;
		return clsid.ToString();
	}

	/// <summary>
	/// Checks InProcServer32, then LocalServer32, and reads each key in the native view first and,
	/// only in a 64-bit process, under Wow6432Node. The flag ends false on a native hit and true on
	/// a Wow6432Node hit, whose path also goes through AdjustSystemDirectory. Null is returned when
	/// no key is found.
	/// </summary>
	private string ResolveProgIdPath(out bool is64BitView)
	{
		is64BitView = this.environmentDescription.IsRunning64;

		var clsid = this.ReadClassId();
		if (clsid == null)
			return null;

		var paths = new[] {
			@"CLSID\" + clsid + @"\InProcServer32",
			@"CLSID\" + clsid + @"\LocalServer32"
		};

		for (var i = 0; i != paths.Length; i++)
		{
			var path = this.localSettings.ReadString(Registry.Local.Key + Registry.Root.Key + paths[i], null);
			if (path != null)
			{
				is64BitView = false;
				return path;
			}
			if (is64BitView)
			{
				path = this.localSettings.ReadString(Registry.Local.Key + Registry.Root.Key + @"Wow6432Node\" + paths[i], null);
				if (path != null)
				{
					is64BitView = true;
					return ExecutablePathQuery.AdjustSystemDirectory(this.environmentDescription, path);
				}
			}
		}

		return null;
	}
}
