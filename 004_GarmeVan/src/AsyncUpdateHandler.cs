using System.Threading.Tasks;

/// <summary>
/// Provides an asynchronous handler for a queued entry.
/// </summary>
/// <param name="entry">The queued entry.</param>
/// <returns>The task to await until the entry is handled.</returns>
internal delegate Task AsyncUpdateHandler(LogUploadQueue.QueuedLogEntry entry);
