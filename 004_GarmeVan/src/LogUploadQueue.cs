/*
 * Keeps a persisted queue of log entries and passes each one to the Replicate event on a
 * background thread until it no longer needs sending. Add filters an entry, appends it under
 * syncRoot, rewrites the whole queue to a JSON file and signals the worker. The constructor
 * reloads that file, so pending entries survive a restart. The worker waits for either a stop or
 * available entries, drains entries one at a time, and then pauses ten seconds before waiting
 * again. Start must be called before Dispose, which joins the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;

using GarmeVan.Common.Contracts.Logger;

internal sealed class LogUploadQueue : IDisposable
{
	internal sealed class QueuedLogEntry
	{
		public LogEntry LogEntry;

		public bool MustSendLog;

		public bool MustSendEvents;

		public bool IsValid => this.LogEntry.IsValid();

		/// <summary>
		/// ProcessNextEntry and PeekNextEntry drop an entry once it becomes invalid or both send
		/// flags are cleared.
		/// </summary>
		public bool NeedsProcessing => this.IsValid && (this.MustSendEvents || this.MustSendLog);

		public QueuedLogEntry(LogEntry logEntry)
		{
			this.LogEntry = logEntry;
			// Events are sent only for one looked-up facility. The log is sent unless the facility
			// is in the prohibited set.
			this.MustSendEvents = (logEntry.Facility == NameLookup.ik(-1735653993));
			this.MustSendLog = !LogFacilities.FacilitiesProhibitedFromSiteRemoteTransfer.Contains(logEntry.Facility);
		}
	}

	private readonly object syncRoot = new object();

	private readonly List<QueuedLogEntry> entries = new List<QueuedLogEntry>();

	private ManualResetEvent entriesAvailable = new ManualResetEvent(false);

	private ManualResetEvent stopRequested = new ManualResetEvent(false);

	private Thread workerThread;

	public event AsyncUpdateHandler Replicate;

	public void Start()
	{
	    this.workerThread = new Thread(delegate ()
	    {
	        while (true)
	        {
	            var waitHandleArray = new WaitHandle[]
	            {
	                this.stopRequested,
	                this.entriesAvailable
	            };
	            // stopRequested has index 0, and WaitAny reports the lowest signalled index, so a
	            // stop wins when both handles are set.
	            if (WaitHandle.WaitAny(waitHandleArray) != 1)
	            {
	                break;
	            }

	            // Drains until the queue is empty, the head entry still needs work, or a handler
	            // fails.
	            while (this.ProcessNextEntry())
	            {
	            }

	            // This wait throttles retries of a head entry that is still pending, and it
	            // returns at once when a stop is requested.
	            if (this.stopRequested.WaitOne(10000))
	            {
	                return;
	            }
	        }
	    });
	    this.workerThread.Start();
	}

	public void Add(LogEntry logEntry)
	{
	    if (!logEntry.IsValid())
	    {
	        return;
	    }
	    var entry = new QueuedLogEntry(logEntry);
	    if (!entry.NeedsProcessing)
	    {
	        return;
	    }

	    lock (this.syncRoot)
	    {
	        this.entries.Add(entry);
	        // Saving inside the lock on every add keeps the file equal to the in-memory list.
	        this.SaveEntries();
	        this.entriesAvailable?.Set();
	    }
	}

	public void Dispose()
	{
	    lock (this.syncRoot)
	    {
	        this.stopRequested.Set();
	    }

	    // Join runs outside the lock because the worker takes the same lock. The handles are
	    // disposed only after the worker has exited.
	    this.workerThread.Join();
	    lock (this.syncRoot)
	    {
	        this.stopRequested.Dispose();
	        this.stopRequested = null;
	        this.entriesAvailable.Dispose();
	        this.entriesAvailable = null;
	    }
	}

    /// <summary>
    /// Returns the head without removing it. Finished entries ahead of it are discarded and saved
    /// once. If the queue turns out empty, entriesAvailable is reset so the worker waits for the
    /// next Add.
    /// </summary>
    private QueuedLogEntry PeekNextEntry()
	{
		QueuedLogEntry result = null;
		bool mustFlush = false;
		lock (this.syncRoot)
		{
			while (this.entries.Count > 0)
			{
				result = this.entries[0];
				if (result.NeedsProcessing)
				{
					break;
				}

			    this.entries.Remove(result);
			    result = null;
			    mustFlush = true;
			}

		    if (mustFlush)
			{
				SaveEntries();
			}

			if (result == null)
			{
				this.entriesAvailable.Reset();
			}
		}
		return result;
	}

	private bool ProcessNextEntry()
	{
		var entry = PeekNextEntry();
		if (entry == null)
		{
			return false;
		}

		try
		{
			// Blocks until the handler's task completes. With no subscribers, nothing runs and the
			// entry keeps its flags.
			this.Replicate?.Invoke(entry).Wait();

			lock (this.syncRoot)
			{
			    if (!entry.NeedsProcessing)
				{
					this.entries.Remove(entry);
				}

				this.SaveEntries();
			}

            // Returning false while the entry is still pending ends the drain, so the worker
            // pauses instead of spinning on the same head.
            return !entry.NeedsProcessing;
		}
		catch
		{
			// A failing handler leaves the entry queued for the next round.
			return false;
		}
	}

	private void SaveEntries()
	{
	    var text = JsonConvert.SerializeObject(this.entries);
	    // The path is relative, so it resolves against the current working directory.
	    File.WriteAllText(NameLookup.ik(-1735642637), text);
	}

	public LogUploadQueue()
	{
	    if (!File.Exists(NameLookup.ik(-1735642637)))
	    {
	        return;
	    }

	    try
	    {
            // Any read or parse failure, including a file that deserializes to null and makes
            // AddRange throw, is swallowed, and the queue starts empty.
            var list = JsonConvert.DeserializeObject<List<QueuedLogEntry>>(File.ReadAllText(NameLookup.ik(-1735642637)));
            entries.AddRange(list);
            if (entries.Count > 0)
            {
                this.entriesAvailable.Set();
            }
        }
	    catch
	    {
	        // ignored
	    }
    }
}
