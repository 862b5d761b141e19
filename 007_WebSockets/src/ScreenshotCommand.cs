using System;
using System.Collections.Generic;
using System.IO;

using Microsoft;

using Dralevio.Common;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;
using ScreenCaptureData = Dralevio.Longinus.Client.Net.WebSockets.JsonRpc.ScreenCaptureData;

internal sealed class ScreenshotCommand : ClientCommandBase
{
	public ScreenshotCommand (IEnvironmentDescription envDescr, IScreenshotManager screenshotManager,
		e_ScreenshotType screenshotType, e_ScreenshotQuality screenshotQuality,
		int width, int height, int width2, int height2)
		: base (Names.CreateScreenshotCommandName, 1)
	{
		Requires.NotNull (envDescr, nameof (envDescr));
		Requires.NotNull (screenshotManager, nameof (screenshotManager));

		m_environmentDescription = envDescr;
		m_screenshotType = screenshotType;
		m_screenshotQuality = screenshotQuality;
		m_width = width;
		m_height = height;
		m_width2 = width2;
		m_height2 = height2;
		m_screenshotManager = screenshotManager;
	}

	public override ClientCommandData GetData ()
	{
		ScreenCaptureData screenCapture = new ScreenCaptureData
		{
			Created = DateTimeOffset.UtcNow,
			Format = $"{m_screenshotType}",
			Width = this.m_width,
			Height = this.m_height,
			Quality = this.m_screenshotQuality
		};

		if (this.m_width2 != 0 && this.m_height2 != 0)
		{
			screenCapture.Width2 = this.m_width2;
			screenCapture.Height2 = this.m_height2;
		}

		var screenshotDatas = new List<ScreenshotData> ();
		for (int i = 0; i < c_MaxScreensCount; i++)
		{
			string originalFilePath = null, thumbnailFilePath = null;
			int originalWidth = default (int), originalHeight = default (int);
			try
			{
				m_screenshotManager.SnapScreenshot (m_environmentDescription, m_screenshotType,
					m_screenshotQuality, i,
					new ScreenshotProperties { Height = this.m_height, Width = this.m_width },
					new ScreenshotProperties
						{ Height = this.m_height2 != 0 ? this.m_height2 : -1, Width = this.m_width2 != 0 ? this.m_width2 : -1 },
					out originalFilePath, out thumbnailFilePath, out originalWidth, out originalHeight);
			}
			catch (InfoFileCorruptedException)
			{
				continue;
			}
			catch (MonitorNotFoundException)
			{
				// No more monitors are attached
				break;
			}
			catch (TimeoutException)
			{
				throw new Exception (Names.ScreenshotTimeoutMessage);
			}

			var screenshotData = new ScreenshotData
			{
				DisplayIdx = i, OriginalHeight = originalHeight, OriginalWidth = originalWidth,
				Big = File.ReadAllBytes (originalFilePath)
			};

			if (!string.IsNullOrEmpty (thumbnailFilePath) && File.Exists (thumbnailFilePath))
			{
				try
				{
					if (File.Exists (thumbnailFilePath))
					{
						screenshotData.Small = File.ReadAllBytes (thumbnailFilePath);
					}
				}
				catch (Exception)
				{
					// Ignore
				}
			}

			screenshotDatas.Add (screenshotData);

			DeleteFile (originalFilePath);
			DeleteFile (thumbnailFilePath);
		}

		screenCapture.Data = screenshotDatas;
		return new ClientCommandData (Names.CreateScreenshotCommandName, screenCapture);

	}

	private void DeleteFile (string filePath)
	{
		if (string.IsNullOrEmpty (filePath))
		{
			return;
		}

		try
		{
			if (File.Exists (filePath))
			{
				File.Delete (filePath);
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}

	public override Type GetResultType ()
	{
		return typeof (ClientCommandResult);
	}

	private readonly IScreenshotManager m_screenshotManager;
	private IEnvironmentDescription m_environmentDescription;
	private e_ScreenshotType m_screenshotType;
	private e_ScreenshotQuality m_screenshotQuality;
	private int m_width;
	private int m_height;
	private int m_width2;
	private int m_height2;

	private const int c_MaxScreensCount = 32;
}
