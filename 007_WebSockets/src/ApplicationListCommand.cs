/*
 * Builds a client command whose payload describes each configured application: its display name,
 * its configured features and, when the executable can be read from the local file system, that
 * file's properties. The constructor only stores the application sequence and the environment.
 * GetData enumerates the sequence on each call, so a lazily evaluated sequence is read again every
 * time. The command expects an empty result type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft;
using Dralevio.Common;
using Dralevio.Common.FileSystem;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using GarmeVan.Remote.Client;
using AppInfo = Dralevio.Longinus.Client.Net.WebSockets.JsonRpc.AppInfo;
using FileInfo = Dralevio.Longinus.Client.Net.WebSockets.JsonRpc.FileInfo;

internal sealed class ApplicationListCommand : ClientCommandBase
{
	private IEnumerable<k_ApplicationConfiguration> applications;
	private IEnvironmentDescription environment;

	public ApplicationListCommand(IEnumerable<k_ApplicationConfiguration> applications, IEnvironmentDescription environment)
		: base(ResourceStringDecoder.GetString(-1797223104), 1)
	{
		Requires.NotNull(applications, ResourceStringDecoder.GetString(-1797223068));
		Requires.NotNull(environment, ResourceStringDecoder.GetString(-1797223147));

		this.applications	= applications;
		this.environment	= environment;
	}

	///<inheritdoc/>
	public override ClientCommandData GetData()
	{
		e_FilePropertyMask fileProperties = e_FilePropertyMask.Default;

		// On any architecture other than X86 the binary type is requested as well, so on X86 the
		// lookup asks only for the default property mask.
		if (this.environment.OperatingSystem.Architecture != e_ProcessorArchitecture.X86)
		{
			fileProperties |= e_FilePropertyMask.BinaryType;
		}

		var fileSystem = new k_LocalFileSystem(new k_LocalFilePropertyProvider(new FileOpener()));

		AppInfo[] appInfos = this.applications.Select(application =>
		{
			FileInfo fileInfo = null;

			// If TryGet fails, for example because the executable is missing, the application is
			// still listed, with a null FileInfo, rather than being dropped.
			if (fileSystem.TryGet(application.Executable, new r_FileProperties(fileProperties), out IFileInfo localFileInfo))
			{
				fileInfo = FileInfo.FromFileInfo(localFileInfo);
			}

			// ShouldRun is true for every entry, whether or not the file lookup succeeded.
			return new AppInfo
			{
				Name				= application.DisplayName,
				ShouldRun			= true,
				ConfiguredFeatures	= application.ConfiguredFeatures,
				FileInfo			= fileInfo
			};
		}).ToArray();

		var data = new ClientCommandData(ResourceStringDecoder.GetString(-1797223104));
		data.AddDataElement(appInfos);

		return data;
	}

	///<inheritdoc/>
	public override Type GetResultType()
	{
		return typeof(EmptyClientCommandResult);
	}
}
