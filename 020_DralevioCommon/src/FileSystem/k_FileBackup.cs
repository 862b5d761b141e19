/*
 * Keeps a rotating set of numbered backup copies of one file beside the file itself. Id 0 is the
 * file; ids 1 to Capacity are backups, named from a scheme with a number marker. Backup shifts
 * every existing copy up by one, dropping the oldest, so the current file becomes backup 1. Every
 * write path (OpenWrite, Write) runs Backup first and then creates the file anew. Restore reads a
 * backup's bytes before rotating, so the restored content survives the shift. The file name and
 * scheme are meant to be set once and then changed only through RenameFile and RenameBackups,
 * which move existing files on disk.
 */
using System;
using System.IO;
using Dralevio.Common.IO;

namespace Dralevio.Common.FileSystem {
	public class k_FileBackup : IBackupSource
	{
		public const string DefaultBackupNameScheme = "{FileName}.backup.{Number}";
		public const int DefaultCapacity = 5;

		private const string ms_NumberSchemeVar = "{Number}";
		private const string ms_FileNameSchemeVar = "{FileName}";

		private string ms_FullFileName;
		private int mi_Capacity;
		private string ms_BackupNameScheme;

		/// <summary>
		/// Leaves both the file name and the scheme null, so each can still be assigned once
		/// through its property.
		/// </summary>
		public k_FileBackup()
			: this(null, DefaultCapacity, null)
		{ }

		public k_FileBackup(string as_FullFileName, int ai_Capacity)
			: this(as_FullFileName, ai_Capacity, DefaultBackupNameScheme)
		{ }

		public k_FileBackup(string as_FullFileName, int ai_Capacity, string as_BackupNameScheme)
		{
			ms_FullFileName = as_FullFileName;
			mi_Capacity = ai_Capacity;
			ms_BackupNameScheme = as_BackupNameScheme;
		}


		/// <summary>
		/// Sets the only backup name scheme.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <exception cref="InvalidOperationException">
		/// Already one backup name scheme is set.
		/// </exception>
		/// <exception cref="ArgumentException">Thrown when <paramref name="value"/> is null or empty or does not contain position marker for the number.</exception>
		public string BackupNameScheme
		{
			get { return ms_BackupNameScheme; }
			set
			{
				if (!string.IsNullOrEmpty(ms_BackupNameScheme))
					throw new InvalidOperationException("Backup name scheme is already set. Use RenameBackups to change it.");

				if (string.IsNullOrEmpty(value) || !value.Contains(ms_NumberSchemeVar))
					throw new ArgumentException("Invalid scheme provided, scheme must not be null or empty and must " +
												" contain position marker for number (\"" + ms_NumberSchemeVar + "\".");

				ms_BackupNameScheme = value;
			}
		}

		public string FullFileName
		{
			get { return ms_FullFileName; }
			set
			{
				// Throws only when both the new and the current value are non-empty, so assigning
				// null or empty clears the name even after it was set.
				if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(ms_FullFileName))
					throw new InvalidOperationException("File name is already set. Use RenameFile to change it.");

				ms_FullFileName = value;
			}
		}
		public void RenameFile(string as_NewFullFileName)
		{
			if (string.IsNullOrEmpty(FullFileName))
				throw new InvalidOperationException("The name of the configuration file is not set.");

			// GetFileName(0) is the full file name, so the move happens only if the file exists;
			// the stored name changes either way.
			if (File.Exists(GetFileName(0)))
				File.Move(FullFileName, as_NewFullFileName);

			ms_FullFileName = as_NewFullFileName;
		}

		public void RenameBackups(string as_NewBackupNameScheme)
		{
			if (string.IsNullOrEmpty(BackupNameScheme))
				throw new InvalidOperationException("No current name scheme for backups available.");

			if (string.IsNullOrEmpty(as_NewBackupNameScheme) || !as_NewBackupNameScheme.Contains(ms_NumberSchemeVar))
				throw new ArgumentException("Invalid scheme provided, scheme must not be null or empty and must " +
											" contain position marker for number (\"" + ms_NumberSchemeVar + "\".");

			// Only ids 1 to Capacity are moved; files above the current capacity keep their old
			// names.
			for (int i = 1; i <= mi_Capacity; i++) {
				string backupName = GetFileName(i);

				if (File.Exists(backupName))
					File.Move(backupName, GetFileName(i, as_NewBackupNameScheme));
			}

			ms_BackupNameScheme = as_NewBackupNameScheme;
		}

		public string GetFileName(int ai_Id)
		{
			return GetFileName(ai_Id, BackupNameScheme);
		}

		private string GetFileName(int ai_Id, string as_BackupSchemeName)
		{
			// Id 0 always maps to the file itself, independent of any scheme.
			if (ai_Id == 0)
				return ms_FullFileName;

			// Use backup naming scheme
			string schemeName = as_BackupSchemeName.Replace(ms_NumberSchemeVar, ai_Id.ToString());
			// For example, scheme "{FileName}.backup.{Number}", file "C:\cfg\app.xml" and id 2
			// give "{FileName}.backup.2", then "C:\cfg\app.xml.backup.2". Any text before the
			// marker is removed, so "old\{FileName}.{Number}" also yields "C:\cfg\app.xml.2".
			// Without the marker, the numbered scheme is returned as a relative name such as
			// "backup.2".
			int fileNameIndex = schemeName.IndexOf(ms_FileNameSchemeVar);
			if (fileNameIndex != -1) {
				// Drop everything before {FileName} and insert the full file name
				schemeName = schemeName.Remove(0, fileNameIndex);

				schemeName = schemeName.Replace(ms_FileNameSchemeVar, this.ms_FullFileName);
			}
			return schemeName;
		}

		public int Capacity
		{
			get { return mi_Capacity; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", "The number of backups must be larger than or equal to zero. The provided value was " + value + ".");

				// Shrinking deletes backups above the new limit. For example, going from 5 to 3
				// deletes backups 5 and 4. Without a scheme no names can be built, so nothing is
				// deleted.
				if (value < mi_Capacity)
					if (!string.IsNullOrEmpty(BackupNameScheme)) {
						for (int i = mi_Capacity; i > value; i--) {
							string fileName = GetFileName(i);

							if (File.Exists(fileName))
								File.Delete(fileName);
						}
					}

				mi_Capacity = value;
			}
		}

		public bool Exists(int ai_BackupId)
		{
			return File.Exists(GetFileName(ai_BackupId));
		}

		public void Backup()
		{
			// With capacity 0 no copies are kept, and the file is left in place.
			if (mi_Capacity == 0)
				return;

			// The oldest slot is freed first, so the moves below never hit an existing target.
			string fileToBeOverwritten = GetFileName(mi_Capacity);
			if (File.Exists(fileToBeOverwritten))
				File.Delete(fileToBeOverwritten);

			// Walking from the highest id down to 0 moves 4→5, 3→4 and so on, and finally the file
			// itself to 1. Afterwards the file no longer exists until it is written again.
			for (int i = mi_Capacity - 1; i >= 0; i--) {
				fileToBeOverwritten = GetFileName(i);
				if (File.Exists(fileToBeOverwritten))
					File.Move(GetFileName(i), GetFileName(i + 1));
			}
		}

		public void Restore(int ai_BackupId)
		{
			// Check if restorable
			if (ai_BackupId < 1 || ai_BackupId > Capacity)
				throw new ArgumentOutOfRangeException("ai_BackupId", "Backup ids start at 1 and in this case end at " + Capacity + ", so there is no backup with id " + ai_BackupId + ".");
			if (!Exists(ai_BackupId))
				throw new InvalidOperationException("Currently there is no backup with id " + ai_BackupId);

			// The bytes are read before Backup renumbers the files; afterwards the same id points
			// to a different copy.
			byte[] restoredContent = Read(ai_BackupId);

			// Backup current settings
			Backup();

			// Restore
			ai_BackupId++;
			File.WriteAllBytes(GetFileName(0), restoredContent);
		}

		public Stream OpenRead(int ai_Id)
		{
			return new FileStream
				   (
				   GetFileName(ai_Id),
				   FileMode.Open,
				   FileAccess.Read,
				   FileShare.Read,
				   1024 * 64
				   );
		}

		/// <summary>
		/// Copies in 64 KB blocks until Read returns 0; the destination stream is not closed.
		/// </summary>
		public void Read(int ai_Id, Stream destination)
		{
			var buffer = new byte[1024 * 64];

			using (var source = OpenRead(ai_Id)) {
				int byteCount;
				while ((byteCount = source.Read(buffer, 0, buffer.Length)) > 0)
					destination.Write(buffer, 0, byteCount);
			}
		}

		public byte[] Read(int ai_Id)
		{
			using (var source = OpenRead(ai_Id)) {
				// Sizes the buffer from the stream length and loops, because one Read call may
				// return fewer bytes than asked. A stream that ends early raises
				// EndOfStreamException.
				byte[] buffer = new byte[source.Length];
				int len = buffer.Length, offset = 0, bytesRead;

				while (len > 0) {
					bytesRead = source.Read(buffer, offset, len);
					if (bytesRead == 0)
						throw new EndOfStreamException();

					offset += bytesRead;
					len -= bytesRead;
				}

				return buffer;
			}
		}

		public Stream OpenWrite()
		{
			// Rotates first, so the previous content is kept as backup 1 before FileMode.Create
			// empties the file.
			Backup();

			return new FileStream
				   (
				   GetFileName(0),
				   FileMode.Create,
				   FileAccess.Write,
				   FileShare.Read,
				   1024 * 64
				   );
		}

		public void Write(Stream source)
		{
			var buffer = new byte[1024 * 64];

			using (var destination = OpenWrite()) {
				int byteCount;
				while ((byteCount = source.Read(buffer, 0, buffer.Length)) > 0)
					destination.Write(buffer, 0, byteCount);
			}
		}

		public void Write(byte[] buffer)
		{
			using (var destination = OpenWrite())
				destination.Write(buffer, 0, buffer.Length);
		}
	}
}
