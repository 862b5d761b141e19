/*
 * Tracks the state, progress and speed of one download; other code reports its progress through
 * ReportProgress, ReportCompleted, ReportInterrupted and Cancel. Each status change is serialized
 * by statusLock, which guards status, the speed samples and the byte and timestamp fields updated
 * from ReportProgress. On completion, the ".partial" file is moved onto the final path, and the
 * download becomes Interrupted if that move fails. Every transition raises its specific event and
 * then Updated, on the reporting thread while statusLock is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using JsonRPC;
using GarmeVan.Modules.Contracts.Downloads;
using GarmeVan.Modules.Contracts.Logger;

namespace GarmeVan.Modules.Downloads {
public class Download : RPCLifeTimeAwareInstance, IDownload, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
{
	/// <summary>
	/// Rolling window of at most 20 per-update speed samples, oldest first; BytesPerSecond is their
	/// median.
	/// </summary>
	private readonly List<long> bytesPerSecond = new List<long>();

	/// <summary>
	/// Used in log messages in place of the real URL.
	/// </summary>
	private readonly string anonymizedUrl;

	private readonly ILogger logger;

	private DownloadStatus status;

	private DownloadUpdatedEventHandler interrupted;

	private DownloadUpdatedEventHandler cancelled;

	private DownloadUpdatedEventHandler completed;

	private DownloadUpdatedEventHandler updated;

	private DownloadSeenEventHandler seen;

	private readonly object statusLock = new object();

	private readonly string targetPath;

	private readonly long totalBytes;

	private readonly string downloadUrl;

	private long downloadedBytes;

	/// <summary>
	/// Time of the last accepted progress report, or construction time before any report;
	/// ReportProgress measures elapsed time from here.
	/// </summary>
	private long lastModifiedDateTicks;

	private long bytesPerSecondMedian;

	public string TargetPath => targetPath;

	public long TotalBytes => totalBytes;

	public string DownloadURL => downloadUrl;

	public long DownloadedBytes
	{
		get
		{
			return downloadedBytes;
		}
		private set
		{
			downloadedBytes = value;
		}
	}

	public DownloadStatus Status
	{
		get
		{
			lock (statusLock)
			{
				return status;
			}
		}
	}

	public long LastModifiedDateTicks
	{
		get
		{
			return lastModifiedDateTicks;
		}
		private set
		{
			lastModifiedDateTicks = value;
		}
	}

	public long BytesPerSecond
	{
		get
		{
			return bytesPerSecondMedian;
		}
		private set
		{
			bytesPerSecondMedian = value;
		}
	}

	public string FileName => Path.GetFileName(TargetPath);

	/// <summary>
	/// SetCompleted moves this file onto TargetPath, and DeleteFragmentsAsync removes it.
	/// </summary>
	public string TemporaryDownloadTargetPath => TargetPath + ".partial";

	public event DownloadUpdatedEventHandler Interrupted
	{
		add
		{
			// Lock-free subscribe: build a new combined delegate and publish it only if the field
			// still holds the value it was built from, otherwise retry with the newer value. The
			// same pattern is used by every event accessor below.
			DownloadUpdatedEventHandler current = interrupted;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler updated = (DownloadUpdatedEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref interrupted, updated, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			DownloadUpdatedEventHandler current = interrupted;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler updated = (DownloadUpdatedEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref interrupted, updated, expected);
			}
			while ((object)current != expected);
		}
	}

	public event DownloadUpdatedEventHandler Cancelled
	{
		add
		{
			DownloadUpdatedEventHandler current = cancelled;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler updated = (DownloadUpdatedEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref cancelled, updated, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			DownloadUpdatedEventHandler current = cancelled;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler updated = (DownloadUpdatedEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref cancelled, updated, expected);
			}
			while ((object)current != expected);
		}
	}

	public event DownloadUpdatedEventHandler Completed
	{
		add
		{
			DownloadUpdatedEventHandler current = completed;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler updated = (DownloadUpdatedEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref completed, updated, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			DownloadUpdatedEventHandler current = completed;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler updated = (DownloadUpdatedEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref completed, updated, expected);
			}
			while ((object)current != expected);
		}
	}

	public event DownloadUpdatedEventHandler Updated
	{
		add
		{
			DownloadUpdatedEventHandler current = updated;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler combined = (DownloadUpdatedEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref updated, combined, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			DownloadUpdatedEventHandler current = updated;
			DownloadUpdatedEventHandler expected;
			do
			{
				expected = current;
				DownloadUpdatedEventHandler combined = (DownloadUpdatedEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref updated, combined, expected);
			}
			while ((object)current != expected);
		}
	}

	public event DownloadSeenEventHandler Seen
	{
		add
		{
			DownloadSeenEventHandler current = seen;
			DownloadSeenEventHandler expected;
			do
			{
				expected = current;
				DownloadSeenEventHandler updated = (DownloadSeenEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref seen, updated, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			DownloadSeenEventHandler current = seen;
			DownloadSeenEventHandler expected;
			do
			{
				expected = current;
				DownloadSeenEventHandler updated = (DownloadSeenEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref seen, updated, expected);
			}
			while ((object)current != expected);
		}
	}

	public Download(string url, string targetPath, long totalBytes, string anonymizedUrl, ILogger logger)
	{
		this.anonymizedUrl = anonymizedUrl;
		this.logger = logger;
		this.totalBytes = totalBytes;
		downloadUrl = url;
		this.targetPath = targetPath;
		// Starts the speed clock so that the first progress report measures from construction.
		LastModifiedDateTicks = DateTime.UtcNow.Ticks;
		logger.Info("Starting new download for '" + anonymizedUrl + "' to '" + TargetPath + "'.");
	}

	public void Cancel()
	{
		lock (statusLock)
		{
			// Unlike the Report methods, this accepts any status except Cancelled, so a completed
			// or interrupted download can still be cancelled.
			if (!base.IsDestroyed && status != DownloadStatus.Cancelled)
			{
				SetCancelled();
			}
		}
	}

	/// <summary>
	/// Errors never reach the caller; a final failure is only logged.
	/// </summary>
	public async Task DeleteFragmentsAsync(bool deleteTemporaryOnly)
	{
		try
		{
			for (int attempt = 0; attempt < 10; attempt++)
			{
				try
				{
					if (File.Exists(TemporaryDownloadTargetPath))
					{
						File.Delete(TemporaryDownloadTargetPath);
					}
					if (!deleteTemporaryOnly && File.Exists(TargetPath))
					{
						File.Delete(TargetPath);
					}
					return;
				}
				catch (Exception ex)
				{
					// Only access and I/O errors are retried, since these may come from a file
					// still being held open. At most 10 attempts are made, 1 second apart, so
					// giving up takes about 9 seconds.
					if (ex is UnauthorizedAccessException || ex is IOException)
					{
						if (attempt == 9)
						{
							throw;
						}
						await Task.Delay(1000);
					}
					else
					{
						throw;
					}
				}
			}
		}
		catch (Exception ex)
		{
			logger.Error("Failed to delete fragments of '" + TargetPath + "'. Error: " + ex.Message);
		}
	}

	public void MarkAsSeen()
	{
		// Takes no lock and does not check status; it only notifies subscribers.
		if (!base.IsDestroyed)
		{
			seen?.Invoke(this);
		}
	}

	public void ReportProgress(long totalDownloadedBytes)
	{
		lock (statusLock)
		{
			// Reports that arrive after completion, interruption, cancellation or destruction are
			// ignored.
			if (base.IsDestroyed || status != DownloadStatus.Progressing)
			{
				return;
			}
			long ticks = DateTime.UtcNow.Ticks;
			long bytesSinceUpdate = totalDownloadedBytes - DownloadedBytes;
			long elapsedTicks = ticks - LastModifiedDateTicks;
			// With no elapsed time, the rate cannot be computed, so the sample is skipped but the
			// totals are still updated. Example: 1,000,000 new bytes over 0.5 s adds a sample of
			// 2,000,000 B/s.
			if (elapsedTicks > 0)
			{
				bytesPerSecond.Add((long)(bytesSinceUpdate / TimeSpan.FromTicks(elapsedTicks).TotalSeconds));
				// Keeps only the 20 most recent samples so the speed follows recent conditions.
				if (bytesPerSecond.Count > 20)
				{
					bytesPerSecond.RemoveAt(0);
				}
			}
			UpdateBytesPerSecondMedian();
			// Must follow the rate calculation, which reads the previous DownloadedBytes and
			// LastModifiedDateTicks.
			DownloadedBytes = totalDownloadedBytes;
			LastModifiedDateTicks = ticks;
			updated?.Invoke(this);
		}
	}

	public void ReportCompleted()
	{
		lock (statusLock)
		{
			// Only a progressing download can complete or be interrupted, so a second report, or
			// one after Cancel, is ignored.
			if (!base.IsDestroyed && status == DownloadStatus.Progressing)
			{
				SetCompleted();
			}
		}
	}

	public void ReportInterrupted()
	{
		lock (statusLock)
		{
			if (!base.IsDestroyed && status == DownloadStatus.Progressing)
			{
				SetInterrupted();
			}
		}
	}

	private void UpdateBytesPerSecondMedian()
	{
		// Sorts a copy because the list must stay in arrival order for RemoveAt(0) to drop the
		// oldest sample.
		long[] sorted = bytesPerSecond.ToArray();
		Array.Sort(sorted);
		int count = sorted.Length;
		if (count == 0)
		{
			BytesPerSecond = 0L;
		}
		else if (count % 2 == 0)
		{
			// Even count averages the two middle values, e.g. 100, 200, 300, 400 gives (200 + 300)
			// / 2 = 250; odd count takes the middle, e.g. 1, 3, 5 gives 3.
			long lower = sorted[count / 2 - 1];
			long upper = sorted[count / 2];
			BytesPerSecond = (long)((lower + upper) / 2.0);
		}
		else
		{
			BytesPerSecond = sorted[count / 2];
		}
	}

	/// <summary>
	/// Runs inside statusLock from ReportCompleted, so the retries below block other status and
	/// progress callers.
	/// </summary>
	private void SetCompleted()
	{
		logger.Info("Download of '" + anonymizedUrl + "' to '" + TargetPath + "' completed.");
		// Without a ".partial" file, the status moves straight to Completed and TargetPath is left
		// untouched.
		if (File.Exists(TemporaryDownloadTargetPath))
		{
			try
			{
				// File.Move throws if the destination exists, so an older file at TargetPath is
				// removed first.
				if (File.Exists(TargetPath))
				{
					File.Delete(TargetPath);
				}
			}
			catch (Exception ex)
			{
				logger.Error("Couldn't delete existing '" + TargetPath + "'. Error: " + ex.Message);
				SetInterrupted();
				return;
			}
			try
			{
				for (int i = 0; i < 10; i++)
				{
					try
					{
						File.Move(TemporaryDownloadTargetPath, TargetPath);
						break;
					}
					catch (IOException ex)
					{
						// Retries only the sharing-violation message, up to 10 tries 1 second
						// apart; any other error, or the tenth failure, is rethrown to the handler
						// below.
						if (i == 9 || !ex.Message.Contains("it is being used by another process."))
						{
							throw;
						}
						Thread.Sleep(1000);
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("Couldn't move '" + TargetPath + "'. Error: " + ex.Message);
				SetInterrupted();
				return;
			}
		}
		// Status is set before the events so that handlers read Completed; reading Status from a
		// handler works because the lock is re-entrant on this thread.
		status = DownloadStatus.Completed;
		// Completed fires before Updated; the same order (specific event, then Updated) is used by
		// SetInterrupted and SetCancelled.
		completed?.Invoke(this);
		updated?.Invoke(this);
	}

	private void SetInterrupted()
	{
		// Also reached from SetCompleted when deleting or moving the file fails, turning a
		// reported completion into an interruption.
		status = DownloadStatus.Interrupted;
		logger.Warn("Download of '" + anonymizedUrl + "' to '" + TargetPath + "' interrupted.");
		interrupted?.Invoke(this);
		updated?.Invoke(this);
	}

	private void SetCancelled()
	{
		// The wording depends on the previous status, so it is logged before status is
		// overwritten.
		logger.Info((status == DownloadStatus.Completed) ? ("Cancelling download to '" + TargetPath + "'.") : ("Cancelling interrupted download to '" + TargetPath + "'."));
		status = DownloadStatus.Cancelled;
		cancelled?.Invoke(this);
		updated?.Invoke(this);
	}
}
}
