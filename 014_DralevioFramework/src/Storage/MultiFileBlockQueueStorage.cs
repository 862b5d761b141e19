/*
 * Keeps a FIFO queue of items on disk, split into numbered block files in one directory, with one
 * serialized envelope per line. Enqueue appends to the newest block and opens a new one when that
 * block reaches the block capacity. Peek reads from the oldest block forward and returns the
 * highest version it saw; Remove then uses that version to drop every item up to it from the
 * front. The first and last block numbers are written to a block map file and to a ".bak" copy
 * whenever NewBlock, Remove or Reset moves them, and Initialize restores them at startup and
 * rescans the block files to rebuild the counters. Einqueue, Peek, Remove and BlockCount all take
 * one shared lock, so the counters and the files change together.
 */
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;
using Dralevio.Framework.Threading;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Dralevio.Framework.Storage
{
    public class MultiFileBlockQueueStorage<T> : IQueueStorage<T>
    {
        #region Inner types

        /// <summary>
        /// One line of a block file: the item plus the version stamped on it at enqueue time, which
        /// Peek and Remove compare.
        /// </summary>
        private struct ItemEnvelope
        {
            public T item;
            public int version;
        }

        /// <summary>
        /// Serialized content of both block map files: the oldest and the newest block numbers
        /// still in use.
        /// </summary>
        private struct BlockDescriptor
        {
            public uint First { get; set; }
            public uint Last { get; set; }
        }

        private static readonly ILogger log = LoggerFactory.Default.Create(nameof(MultiFileBlockQueueStorage<T>));

        #endregion

        #region Fields

        /// <summary>
        /// Composite format for block file names; String.Format puts the block number at {0}, so
        /// the default format gives names like "items.7.json".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string filenameFormatStr;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string firstBlockNumberFilename;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string lastBlockNumberFilename;

        /// <summary>
        /// Separator between envelopes in a block file; its first entry is also written after each
        /// envelope.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string[] newlines = new string[] { Environment.NewLine };

        /// <summary>
        /// Number of items the newest block may take from Einqueue before NewBlock starts another.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int blockCapacity;

        /// <summary>
        /// NewBlock drops whole oldest blocks while count minus blockCapacity exceeds this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int totalCapacity;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string storagePath;

        /// <summary>
        /// Items held across all blocks from first to last; Initialize rebuilds it from the files.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int count;

        /// <summary>
        /// Items in block lastBlockNumber, the block Einqueue appends to.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int activeFileItemCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint firstBlockNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint lastBlockNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITextSerializer serializer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object syncObject = new object();

        /// <summary>
        /// Last version handed out; Initialize reloads it from the last item on disk, so numbering
        /// carries on after a restart.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int versionSeed;

        #endregion

        #region Construction

        /// <summary>
        /// Uses "items.{0}.json" for block files and "items.blockmap" for the map file.
        /// </summary>
        public MultiFileBlockQueueStorage(
            int blockCapacity,
            int totalCapacity,
            string storagePath,
            ITextSerializer serializer)
           : this(blockCapacity, totalCapacity, storagePath, "items.{0}.json", "items.blockmap", serializer)
        { }

        public MultiFileBlockQueueStorage(
            int blockCapacity,
            int totalCapacity,
            string storagePath,
            string fileNameFormatStr,
            string propFileName,
            ITextSerializer serializer)
        {
            Requires.Argument(blockCapacity > 0, nameof(blockCapacity), "Must be greater than 0.");
            Requires.Argument(totalCapacity > 0, nameof(totalCapacity), "Must be greater than 0.");
            Requires.NotNullOrEmpty(storagePath, nameof(storagePath));
            Requires.NotNullOrEmpty(fileNameFormatStr, nameof(fileNameFormatStr));
            Requires.NotNull(serializer, nameof(serializer));

            if (!Directory.Exists(storagePath))
            {
                Directory.CreateDirectory(storagePath);
            }

            this.blockCapacity = blockCapacity;
            this.totalCapacity = totalCapacity;
            this.serializer = serializer;

            this.storagePath = storagePath;
            this.activeFileItemCount = 0;

            this.filenameFormatStr = fileNameFormatStr;

            // Both paths hold the same descriptor; the second, with the ".bak" suffix, is what
            // Initialize reads when the first cannot be restored.
            this.firstBlockNumberFilename = GetPersistedFilePath(propFileName);
            this.lastBlockNumberFilename = GetPersistedFilePath(propFileName + ".bak");

            // Runs last because it needs the paths, the format string and the serializer set
            // above.
            Initialize();
        }

        #endregion

        #region IQueueStorage<T>

        public void Einqueue(T item)
        {
            lock (syncObject)
            {
                // A full newest block is closed first, so the envelope always lands in a block
                // that is below capacity.
                if (activeFileItemCount == blockCapacity) NewBlock();
                // Versions rise by one per item: a seed of 41 stamps 42. After Int32.MaxValue the
                // next stamp is 1.
                var envelope = new ItemEnvelope { item = item, version = this.versionSeed = versionSeed == Int32.MaxValue ? 1 : versionSeed + 1};
                Enqueue(lastBlockNumber, envelope);
                activeFileItemCount++;
                count++;
            }
        }

        public IEnumerable<T> Peek(int maxCount, out int version)
        {
            Requires.Range(maxCount > 0, nameof(maxCount), "Must be greater than 0.");

            lock (syncObject)
            {
                Verify.Operation(Count > 0, "Cannot peek without items.");

                // With only one block, a new one is opened first, so items enqueued after this
                // peek go to a later file than the one being read.
                if (firstBlockNumber == lastBlockNumber) NewBlock();

                var dequeued = new List<ItemEnvelope>(Math.Min(maxCount, count));
                uint blockNumber = firstBlockNumber;

                // Reads whole blocks oldest first until min(maxCount, count) envelopes are
                // gathered; e.g. maxCount 5 over blocks of 4 and 4 takes all of the first block
                // and one item of the second.
                while (dequeued.Count < Math.Min(maxCount, count))
                {
                    var items = TryRead(blockNumber++);
                    if (dequeued.Count + items.Count() > maxCount)
                        items = items.Take(maxCount - dequeued.Count).ToList();
                    dequeued.AddRange(items);
                }

                // Highest version among the returned items; passing it to Remove drops these items
                // and every older one.
                version = dequeued.Count == 0 ? 0 : dequeued.Max(e => e.version);

                return dequeued.Select(e => e.item).ToArray();
            }
	    }

        public int Count { get { return count; } }

        /// <summary>
        /// Drops, from the front, items whose version is not greater than the given one, and
        /// returns how many were dropped.
        /// </summary>
        public int Remove(int version)
        {
            var removedCount = 0;
            
            lock (syncObject)
            {
                for (uint blockNumber = firstBlockNumber; blockNumber <= lastBlockNumber; blockNumber++)
                {
                    var items = TryRead(blockNumber);
                    var remainingItems = items.Where(e => e.version > version).ToArray();
                    // Stops at the first non-empty block from which nothing would be removed.
                    if (items.Any() && items.Count() == remainingItems.Length)
                    {
                        break;
                    }
                    if (!items.Any() && firstBlockNumber == lastBlockNumber)
                    {
                        break;
                    }

                    removedCount += items.Count() - remainingItems.Count();

                    // For a fully drained block, the map files are updated before its file is
                    // deleted, and the first number moves on by one but never past
                    // lastBlockNumber. With first 3 and last 5, draining block 3 sets first to 4;
                    // draining block 5 leaves it at 5.
                    if (!remainingItems.Any())
                    {
                        Persist(firstBlockNumberFilename, Math.Min(lastBlockNumber, blockNumber + 1), lastBlockNumber);
                        Persist(lastBlockNumberFilename, Math.Min(lastBlockNumber, blockNumber + 1), lastBlockNumber);
                        firstBlockNumber = Math.Min(lastBlockNumber, blockNumber + 1);

                        count -= items.Count() - remainingItems.Count();
                        Delete(blockNumber);

                        // Once the newest block has also been drained and nothing is left, Reset
                        // renumbers from block 1.
                        if (lastBlockNumber == firstBlockNumber && count == 0)
                        {
                            Reset();
                        }
                    }
                    else
                    {
                        // Every earlier pass drained its block and moved firstBlockNumber onto the
                        // next one, so here it equals blockNumber, and that block is rewritten
                        // with only the surviving items.
                        TryWrite(firstBlockNumber, remainingItems);
                        count -= items.Count - remainingItems.Count();
                        // If this is also the newest block, its fill count shrinks with it, so the
                        // capacity check in Einqueue stays right.
                        if (firstBlockNumber == lastBlockNumber)
                        {
                            activeFileItemCount = remainingItems.Length;
                        }
                        break;
                    }
                }
            }

            return removedCount;
        }

        public uint BlockCount { get {
                lock (syncObject)
                {
                    // Counts the closed blocks plus the newest one only if it holds items; e.g.
                    // first 3, last 5 and two items in block 5 give 3.
                    return (lastBlockNumber - firstBlockNumber) + (uint)(activeFileItemCount > 0 ? 1 : 0);
                }
            }
        }

        #endregion

        #region Methods

        private void NewBlock()
        {
            // The map files name the new block before its file is touched.
            Persist(firstBlockNumberFilename, firstBlockNumber, lastBlockNumber + 1);
            Persist(lastBlockNumberFilename, firstBlockNumber, lastBlockNumber + 1);

            // A leftover file with the new number is removed, so appends start from an empty file.
            var filePath = GetFileNameFor(lastBlockNumber + 1);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            lastBlockNumber++;
            activeFileItemCount = 0;

            // Example: blockCapacity 10, totalCapacity 30 and count 41 give 31 > 30, so the oldest
            // block goes; if it held 10 items, count drops to 31 and 21 no longer exceeds 30.
            while (count - blockCapacity > totalCapacity)
            {
                var items = TryRead(firstBlockNumber);
                filePath = GetFileNameFor(firstBlockNumber);

                Persist(firstBlockNumberFilename, firstBlockNumber + 1, lastBlockNumber);
                Persist(lastBlockNumberFilename, firstBlockNumber + 1, lastBlockNumber);
                firstBlockNumber++;
                count -= items.Count();
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        private bool Exists(uint blockNumber)
        {
            var filePath = GetFileNameFor(blockNumber);
            return File.Exists(filePath);
        }

        private void Delete(uint blockNumber)
        {
            var filePath = GetFileNameFor(blockNumber);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        private string GetFileNameFor(uint number)
        {
            return GetPersistedFilePath(String.Format(this.filenameFormatStr, number));
        }

        private int GetBlocksCount()
        {
            return totalCapacity / blockCapacity + 1;
        }

        /// <summary>
        /// A missing file reads as an empty block; otherwise each non-empty line is deserialized in
        /// file order.
        /// </summary>
        private List<ItemEnvelope> TryRead(uint blockNumber)
        {
            var items = new List<ItemEnvelope>();
            if (Exists(blockNumber))
            {
                foreach (var line in File.ReadAllText(GetFileNameFor(blockNumber)).Split(newlines, StringSplitOptions.RemoveEmptyEntries))
                {
                    items.Add(serializer.Deserialize<ItemEnvelope>(line));
                }
            }
            return items;
        }

        private void Enqueue(uint blockNumber, ItemEnvelope item)
        {
            var itemBytes = serializer.Serialize(item);
            // Opens in append mode, creating the file when absent, and writes UTF-8.
            using (var stream = new StreamWriter(GetFileNameFor(blockNumber), true, Encoding.UTF8))
            {
                stream.Write(itemBytes);
                stream.Write(newlines[0]);
            }
        }

        /// <summary>
        /// Falls back to the ".bak" map file, and then to Reset; Reset runs with first set to 1 by
        /// Restore, so it deletes block 1's file.
        /// </summary>
        private void Initialize()
        {
            if (!Restore(firstBlockNumberFilename, out firstBlockNumber, out lastBlockNumber))
            {
                if(!Restore(lastBlockNumberFilename, out firstBlockNumber, out lastBlockNumber))
                    Reset();
            }
            // The stored last number is set aside; the end of the queue is found by walking
            // consecutive block files up from the first one.
            lastBlockNumber = firstBlockNumber;

            IEnumerable<ItemEnvelope> items = null;
            while (Exists(lastBlockNumber))
            {
                items = TryRead(lastBlockNumber);
                if (items.Any())
                {
                    // Each non-empty block overwrites the seed, so it ends as the version of the
                    // last item in the last non-empty block.
                    versionSeed = items.Last().version;
                }
                count += items.Count();
                lastBlockNumber++;
            }
            // The loop stops one past the final existing file, so it steps back, unless no file
            // was found and first and last stay equal.
            if (lastBlockNumber > firstBlockNumber)
            {
                lastBlockNumber--;
            }
            // items still holds the last block read, so its size is the newest block's fill level;
            // with no block files it is 0.
            activeFileItemCount = items == null ? 0 : items.Count();
        }

        /// <summary>
        /// Deletes only the first block's file, renumbers to 1, clears the counters and rewrites
        /// both map files.
        /// </summary>
        private void Reset()
        {
            Delete(firstBlockNumber);
            firstBlockNumber = lastBlockNumber = 1;
            activeFileItemCount = 0;
            count = 0;
            Persist(firstBlockNumberFilename, firstBlockNumber, lastBlockNumber);
            Persist(lastBlockNumberFilename, firstBlockNumber, lastBlockNumber);
        }

        private void TryWrite(uint blockNumber, IEnumerable<ItemEnvelope> items)
        {
            // Overwrites the file, so it ends up holding exactly the given envelopes, one per
            // line.
            using (var stream = new StreamWriter(GetFileNameFor(blockNumber), false, Encoding.UTF8))
            {
                foreach (var item in items)
                {
                    var itemBytes = serializer.Serialize(item);
                    stream.Write(itemBytes);
                    stream.Write(newlines[0]);
                }
            }
        }

        private string GetPersistedFilePath(string filename)
        {
            return Path.Combine(this.storagePath, filename);
        }

        /// <summary>
        /// Returns false, with both numbers set to 1, when the file is missing or empty; an empty
        /// file is also deleted.
        /// </summary>
        private bool Restore(string filename, out uint firstBlockNumber, out uint lastBlockNumber)
        {
            Requires.NotNullOrEmpty(filename, nameof(filename));

            firstBlockNumber = lastBlockNumber = 1;

            if (!File.Exists(filename))
            {
                return false;
            }

            var tryCount = 2;

            string fileContent = null;
            // Makes two read attempts and uses the content of the last successful one; an
            // IOException on the first is only logged, and one on the second is rethrown.
            while (tryCount-- > 0)
            {
                try
                {
                    fileContent = File.ReadAllText(filename);
                    if (String.IsNullOrEmpty(fileContent))
                    {
                        File.Delete(filename);
                        return false;
                    }
                }
                catch (IOException ex)
                {
                    if (tryCount > 0)
                    {
                        log.Error("Data corruption could be possible, file will be deleted and service initialized in busty mode.");
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }

            try
            {
                var metadata = serializer.Deserialize<BlockDescriptor>(fileContent);
                firstBlockNumber = metadata.First;
                lastBlockNumber = metadata.Last;

                Assumes.True(lastBlockNumber >= firstBlockNumber, "Last block number must not precede the first block number.");
                return true;
            }
            catch (SerializationException)
            {
                log.Error("De-serialization errors occurred while reading {0}. File will remain unchanged and exception will propagate.", filename);
                throw;
            }
            catch (Exception)
            {
                File.Delete(filename);
                throw;
            }
        }

        private void Persist(string filename, uint firstBlockNumber, uint lastBlockNumber)
        {
            var metadata = new BlockDescriptor
            {
                First = firstBlockNumber,
                Last = lastBlockNumber,
            };
            var fileContent = serializer.Serialize(metadata);

            var tryCount = 2;
            // A failed write is logged and tried once more; a second IOException is rethrown, and
            // success leaves the loop.
            while (tryCount-- > 0)
            {
                try
                {
                    File.WriteAllText(filename, fileContent);
                }
                catch (IOException ex)
                {
                    if (tryCount > 0)
                    {
                        log.Info(ex, "Access to file {0} is blocked. Retrying...");
                    }
                    else
                    {
                        throw;
                    }
                    continue;
                }
                break;
            }
        }

        #endregion
    }
}
