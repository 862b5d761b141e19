using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;

internal sealed class DiskInfoCommand : ClientCommandBase
{
	private readonly bool m_includeNetworkDrives;

	public DiskInfoCommand (bool includeNetworkDrives)
		: base (Names.GetStatisticsCommandName, 1)
	{
		m_includeNetworkDrives = includeNetworkDrives;
	}

	public override ClientCommandData GetData ()
	{
		var drives = DriveInfo.GetDrives ();

		if (RuntimeInformation.IsOSPlatform (OSPlatform.Linux))
		{
			drives = drives.Where (x => x.RootDirectory.FullName != "/var/lib/docker/overlay2").ToArray ();
		}

		DiskInfo[] diskInfo = drives.Select (x => GetDriveInfo (x)).ToArray ();

		var retVal = new ClientCommandData (Name);
		retVal.AddDataElement (diskInfo);
		return retVal;
	}

	private DiskInfo GetDriveInfo (DriveInfo drive)
	{
		var result = new DiskInfo ();

		try
		{
			result.RootPath = drive.RootDirectory.FullName;
			result.DriveType = drive.DriveType;
		}
		catch (Exception)
		{
			result.RootPath = null;
			result.DriveType = DriveType.Unknown;
		}

		if (!m_includeNetworkDrives && (result.DriveType != DriveType.Fixed && result.DriveType != DriveType.Network))
		{
			return result;
		}

		try
		{
			result.Label = drive.VolumeLabel;
			result.Serial = 0;
			result.FsName = drive.DriveFormat;
			result.Flags = 0;
		}
		catch (Exception)
		{
		}

		try
		{
			result.TotalSize = drive.TotalSize;
			result.AvailableFreeSpace = drive.AvailableFreeSpace;
		}
		catch (Exception)
		{
		}

		return result;
	}

	public override Type GetResultType ()
	{
		return typeof (CountClientCommandResult);
	}
}
