/*
 * Provides file and directory operations (existence checks, copy, move, delete, enumerate, read,
 * write, describe), with each public async method running its private synchronous counterpart on
 * the thread pool through Task.Run. Copy, move, delete and enumerate accept an optional progress
 * handler. They poll its MustCancel between items and report per-item progress. They finish with a
 * final report and dispose the handler in a finally block, so a handler serves exactly one
 * operation. Handlers come from CreateProgressHandler, which binds them to the constructor's
 * message handler. Enumerate and describe both build entry metadata through GetEntryDescription.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Common.Progress;

#endregion

namespace GarmeVan.Common.FileSystem
{
	public class FileSystem : IFileSystem
	{
		/// <summary>
		/// Used only to construct progress handlers in CreateProgressHandler.
		/// </summary>
		private readonly IMessageHandler mMessageHandler;

		public FileSystem(IMessageHandler messageHandler)
		{
			mMessageHandler = messageHandler;
		}

		public bool Exists(string path) { return File.Exists(path) || Directory.Exists(path); }

		/// <summary>
		/// File.GetAttributes also works on directories; the Exists guard makes a missing path
		/// return false instead of throwing.
		/// </summary>
		public bool IsDirectory(string path) { return Exists(path) && (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory; }

		public bool IsFile(string path) { return Exists(path) && (File.GetAttributes(path) & FileAttributes.Directory) != FileAttributes.Directory; }

		public Task CopyAsync(string source, string destination, IProgressHandler progressHandler = null)
		{
			return Task.Run(() =>
			{
				try
				{
					CopyInternal(source, destination, progressHandler);
					// The Total-of-Total report marks completion for listeners; the finally
					// disposes the handler whether the copy succeeds, throws or is cancelled.
					progressHandler?.ReportProgress(progressHandler.Total, progressHandler.Total);
				}
				finally
				{
					progressHandler?.Dispose();
				}
			});
		}

		private void CopyInternal(string spath, string dpath, IProgressHandler progressHandler)
		{
			if (IsDirectory(spath))
			{
				if (!IsDirectory(dpath))
					CreateDirectoryInternal(dpath);

				// The whole subdirectory tree is created first so every file's target folder
				// exists; targets swap the source root text for the destination, e.g. source C:\a
				// and destination D:\b map C:\a\s\f.txt to D:\b\s\f.txt.
				foreach (var dir in Directory.GetDirectories(spath, "*", SearchOption.AllDirectories))
				{
					Directory.CreateDirectory(dir.Replace(spath, dpath));
				}

				var files = Directory.GetFiles(spath, "*", SearchOption.AllDirectories);
				var fileCount = 0;
				foreach (var file in files)
				{
					// Cancellation is checked before each file, so files already copied stay in
					// place when OperationCanceledException propagates through the returned task.
					if (progressHandler != null && progressHandler.MustCancel)
					{
						throw new OperationCanceledException();
					}

					var destinationFile = file.Replace(spath, dpath);
					// Progress is reported before each copy with a zero-based index, so three
					// files give 0/3, 1/3, 2/3, and CopyAsync adds the final report; existing
					// destination files are overwritten.
					progressHandler?.ReportProgress(fileCount++, files.Length, new CopyMoveProgressInformation {From = file, To = destinationFile});
					File.Copy(file, destinationFile, true);
				}
			}
			else
			{
				// A single file is copied without overwrite, so an existing destination makes
				// File.Copy throw.
				progressHandler?.ReportProgress(0, 1, new CopyMoveProgressInformation {From = spath, To = dpath});
				File.Copy(spath, dpath);
			}
		}

		public Task CreateDirectoryAsync(string source)
		{
			return Task.Run(() => CreateDirectoryInternal(source));
		}

		private void CreateDirectoryInternal(string path)
		{
			Directory.CreateDirectory(path);
		}

		public Task DeleteAsync(string path, bool recursive, IProgressHandler progressHandler = null)
		{
			return Task.Run(() =>
			{
				try
				{
					DeleteInternal(path, recursive, progressHandler);
					progressHandler?.ReportProgress(progressHandler.Total, progressHandler.Total);
				}
				finally
				{
					progressHandler?.Dispose();
				}
			});
		}

		private void DeleteInternal(string path, bool recursive, IProgressHandler progressHandler)
		{
			if (IsDirectory(path))
			{
				// With a handler and recursive deletion, files are removed one by one so each is
				// reported and cancellation is honoured, and Directory.Delete then clears the
				// emptied folders; without a handler Directory.Delete does everything in one call.
				if (progressHandler != null && recursive)
				{
					var entries = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
					var cur = 0;
					foreach (var entry in entries)
					{
						// Cancelling here leaves the directory partly deleted; removed files are
						// gone.
						if (progressHandler != null && progressHandler.MustCancel)
						{
							throw new OperationCanceledException();
						}

						progressHandler?.ReportProgress(cur++, entries.Length, new EnumerateDeleteProgressInformation {Path = entry});
						File.Delete(entry);
					}
				}

				Directory.Delete(path, recursive);
			}
			else
			{
				progressHandler?.ReportProgress(0, 1, new EnumerateDeleteProgressInformation {Path = path});
				File.Delete(path);
			}
		}

		public Task<FileSystemEntryDescription[]> EnumerateAsync(string path, string searchPattern, bool searchInSubDirectories, IProgressHandler progressHandler = null)
		{
			return Task.Run(() =>
			{
				try
				{
					var res = EnumerateInternal(path, searchPattern, searchInSubDirectories, progressHandler);
					// Enumeration has no known total in advance, so the closing report uses
					// Current for both values.
					progressHandler?.ReportProgress(progressHandler.Current, progressHandler.Current);
					return res;
				}
				finally
				{
					progressHandler?.Dispose();
				}
			});
		}

		private FileSystemEntryDescription[] EnumerateInternal(string path, string searchPattern, bool searchInSubDirectories, IProgressHandler progressHandler)
		{

			if (progressHandler != null && progressHandler.MustCancel)
			{
				throw new OperationCanceledException();
			}

			var res = new List<FileSystemEntryDescription>();
			// Only the top level is listed here and deeper levels come from the recursion below,
			// so at each level directories precede files and parent entries precede their
			// children's.
			var dirs = Directory.GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
			var files = Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
			// cur and max start from the handler's Current rather than zero and each entry raises
			// both, so the total grows as entries appear: from 0, the first entry reports 0 of 1,
			// the second 1 of 2.
			var cur = progressHandler?.Current ?? 0;
			var max = cur;
			foreach (var dir in dirs)
			{
				if (progressHandler != null && progressHandler.MustCancel)
				{
					throw new OperationCanceledException();
				}

				progressHandler?.ReportProgress(cur++, ++max, new EnumerateDeleteProgressInformation {Path = dir});
				res.Add(GetEntryDescription(dir));
			}

			foreach (var file in files)
			{
				if (progressHandler != null && progressHandler.MustCancel)
				{
					throw new OperationCanceledException();
				}

				progressHandler?.ReportProgress(cur++, ++max, new EnumerateDeleteProgressInformation {Path = file});
				res.Add(GetEntryDescription(file));
			}

			if (searchInSubDirectories)
			{
				// Recursion visits every subdirectory regardless of searchPattern, so matches
				// nested under non-matching folders are still found.
				foreach (var dir in Directory.GetDirectories(path))
				{
					try
					{
						res.AddRange(EnumerateInternal(dir, searchPattern, true, progressHandler));
					}
					catch (OperationCanceledException)
					{
						// Cancellation is rethrown to stop the whole walk, while any other failure
						// inside a subdirectory, such as denied access, skips just that subtree.
						throw;
					}
					catch
					{
						// ignored
					}
				}
			}

			if (progressHandler != null && progressHandler.MustCancel)
			{
				throw new OperationCanceledException();
			}
			return res.ToArray();
		}

		public Task MoveAsync(string sourcePath, string destinationPath, IProgressHandler progressHandler = null)
		{
			return Task.Run(() =>
			{
				try
				{
					MoveInternal(sourcePath, destinationPath, progressHandler);
					progressHandler?.ReportProgress(progressHandler.Total, progressHandler.Total);
				}
				finally
				{
					progressHandler?.Dispose();
				}
			});
		}

		private void MoveInternal(string spath, string dpath, IProgressHandler progressHandler)
		{
			if (IsDirectory(spath))
			{
				if (Exists(dpath))
				{
					if (!IsDirectory(dpath))
						throw new IOException("destination path is not a directory");

					var sourceDrive = new DriveInfo(Path.GetPathRoot(spath));
					var destinationDrive = new DriveInfo(Path.GetPathRoot(dpath));
					// When the destination directory exists and has the same drive root as the
					// source, the directory is moved in one Directory.Move call with a single
					// progress report.
					if (sourceDrive.Equals(destinationDrive))
					{
						progressHandler?.ReportProgress(0, 1, new CopyMoveProgressInformation {From = spath, To = dpath});
						Directory.Move(spath, dpath);
						return;
					}
				}
				else
				{
					CreateDirectoryInternal(dpath);
				}

				// Otherwise the tree is rebuilt at the destination, each file is moved
				// individually, and the source tree is deleted at the end.
				foreach (var dir in Directory.GetDirectories(spath, "*", SearchOption.AllDirectories))
				{
					Directory.CreateDirectory(dir.Replace(spath, dpath));
				}

				var files = Directory.GetFiles(spath, "*", SearchOption.AllDirectories);
				var fileCount = 0;
				foreach (var file in files)
				{
					// Cancelling leaves files split between source and destination, since moved
					// files are not moved back.
					if (progressHandler != null && progressHandler.MustCancel)
					{
						throw new OperationCanceledException();
					}

					var destinationFile = file.Replace(spath, dpath);
					progressHandler?.ReportProgress(fileCount++, files.Length, new CopyMoveProgressInformation {From = file, To = destinationFile});
					File.Move(file, destinationFile);
				}

				Directory.Delete(spath, true);
			}
			else
			{
				progressHandler?.ReportProgress(0, 1, new CopyMoveProgressInformation {From = spath, To = dpath});
				File.Move(spath, dpath);
			}
		}

		public Task<string> ReadAllTextAsync(string path) { return Task.Run(() => ReadAllTextInternal(path)); }

		private string ReadAllTextInternal(string path) { return File.ReadAllText(path); }

		public Task WriteAllTextAsync(string path, string content)
		{
			return Task.Run(() => WriteAllTextInternal(path, content));
		}

		private void WriteAllTextInternal(string path, string content)
		{
			File.WriteAllText(path, content);
		}

		public Task<byte[]> ReadAsync(string filePath, int offset = 0, int count = 0) { return Task.Run(() => ReadInternal(filePath, offset, count)); }

		private byte[] ReadInternal(string filePath, int offset, int count)
		{
			using (var fileStream = File.OpenRead(filePath))
			{
				// A count of 0 means read to the end from offset, e.g. offset 40 in a 100-byte
				// file gives length 60.
				var length = count == 0 ? (int) (fileStream.Length - offset) : count;
				var bytes = new byte[length];
				fileStream.Seek(offset, SeekOrigin.Begin);
				var read = fileStream.Read(bytes, 0, length);
				// Read may return fewer bytes than requested, e.g. offset 90 with count 20 on a
				// 100-byte file yields 10, so the array is trimmed to what was read.
				Array.Resize(ref bytes, read);
				return bytes;
			}
		}


		public Task WriteAsync(string filePath, byte[] contents)
		{
			return Task.Run(() => WriteInternal(filePath, contents));
		}

		private void WriteInternal(string filePath, byte[] contents)
		{
			File.WriteAllBytes(filePath, contents);
		}

		public Task<FileSystemEntryDescription> GetDescriptionAsync(string path)
		{
			return Task.Run(() => GetDescriptionInternal(path));
		}

		private FileSystemEntryDescription GetDescriptionInternal(string path)
		{
			// A missing path yields null instead of an exception.
			if (!Exists(path))
				return null;

			return GetEntryDescription(path);
		}

		public IProgressHandler CreateProgressHandler() => new ProgressHandler(mMessageHandler);

		private FileSystemEntryDescription GetEntryDescription(string path)
		{
			var fsd = new FileSystemEntryDescription
			{
				Path = path,
				Attributes = File.GetAttributes(path)
			};

			// Only files get size and extension; directories receive just name and UTC timestamps.
			if ((fsd.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
			{
				var di = new DirectoryInfo(path);
				fsd.IsDirectory = true;
				fsd.Created = di.CreationTimeUtc;
				fsd.Modified = di.LastWriteTimeUtc;
				fsd.Name = di.Name;
			}
			else
			{
				var fi = new FileInfo(path);
				fsd.IsFile = true;
				fsd.SizeInBytes = fi.Length;
				fsd.Created = fi.CreationTimeUtc;
				fsd.Modified = fi.LastWriteTimeUtc;
				fsd.Name = fi.Name;
				fsd.Extension = fi.Extension;
			}

			return fsd;
		}
	}
}
