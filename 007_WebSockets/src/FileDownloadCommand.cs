/*
 * Downloads a file in chunks into a new temporary file. Each GetData asks for the next range,
 * starting at bytesReceived. Each ProcessResult appends the returned bytes and marks the command
 * completed once the byte count reaches the declared size. The caller gets the temporary file's
 * name through the response created in the constructor, and Dispose closes the stream.
 */
using System;
using System.IO;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

internal sealed class FileDownloadCommand : ClientCommandBase
{
	private const long ChunkSize = 65536;

	private string fileName;
	private long fileSize;
	private long bytesReceived;
	private FileDownloadV1CommandResponse response;
	private string downloadedFileName;
	private FileStream stream;

	public FileDownloadCommand(long fileSize, string fileName, out FileDownloadV1CommandResponse response)
		: base(ResourceStringDecoder.GetString(-1797221725), 1)
	{
		this.fileSize	= fileSize;
		this.fileName	= fileName;
		this.response	= response = new FileDownloadV1CommandResponse();

		// Path.GetTempFileName creates an empty file, and FileMode.OpenOrCreate then opens that
		// file for writing.
		response.DownloadedFileName = this.downloadedFileName = Path.GetTempFileName();

		this.stream = new FileStream(this.downloadedFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
		this.stream.Seek(0, SeekOrigin.Begin);
	}

	///<inheritdoc/>
	public override ClientCommandData GetData()
	{
		// The requested length is the smaller of 65536 and the remaining bytes. For example, with
		// fileSize 100000 and 65536 already received, it asks for 34464.
		return new ClientCommandData(ResourceStringDecoder.GetString(-1797221725),
			this.fileName, this.bytesReceived, (int)Math.Min(ChunkSize, this.fileSize - this.bytesReceived), this.fileSize);
	}

	///<inheritdoc/>
	public override Type GetResultType()
	{
		return typeof(DownloadResult);
	}

	///<inheritdoc/>
	public override void ProcessResult(ClientCommandResult result)
	{
		var downloadResult = (DownloadResult)result;

		this.stream.Write(downloadResult.Bytes, 0, downloadResult.Bytes.Length);
		this.bytesReceived += downloadResult.Bytes.Length;

		// Completion depends only on the count, so an empty chunk before the end leaves the
		// command incomplete, and receiving more than fileSize still completes it.
		SetCompleted(this.bytesReceived >= this.fileSize);
	}

	///<inheritdoc/>
	public override void Dispose()
	{
		base.Dispose();
		this.stream?.Close();
	}
}
