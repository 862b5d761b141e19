/*
 * Turns an encrypted classification file into in-memory SQLite databases. The file is decrypted
 * once per entry-assembly version into the cache folder, and cache files of other versions are
 * deleted. The decrypted copy is loaded into a master in-memory database. CreateConnection hands
 * each caller a fresh in-memory copy, so writes through one connection reach neither the master,
 * the other copies nor the file. On first creation Categories and KeywordData are emptied in the
 * cached file itself, so later loads of that version see them empty too.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarmeVan.Common.Security;
using SQLite = System.Data.SQLite;

namespace GarmeVan.Modules.WebFilter.WebsiteClassification
{
	public class EncryptedDatabaseFromFile : IDisposable
	{
		private readonly SQLite.SQLiteConnection _connection;

		public EncryptedDatabaseFromFile(string filePath, string cacheFolderPath)
		{
			var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
			var copyFilePath = Path.Combine(cacheFolderPath, "WebClassificationDatabase-" + version + ".db");
			// Runs before the existence check, keeping only the file name for the current version.
			DeleteOldCachedFiles(cacheFolderPath, copyFilePath);

			_connection = new SQLite.SQLiteConnection("Data Source=:memory:");
			_connection.Open();

			var copyFileExisting = File.Exists(copyFilePath);
			if (!copyFileExisting)
			{
				var allBytes = File.ReadAllBytes(filePath);
				var decryptedBytes = BufferCipher.Decrypt(allBytes, "DATABASE_KEY_PLACEHOLDER");
				File.WriteAllBytes(copyFilePath, decryptedBytes);
			}

			var fileConnection = new SQLite.SQLiteConnection("Data Source=" + copyFilePath);
			try
			{
				fileConnection.Open();

				if (!copyFileExisting)
				{
					var categoriesDeleteCommand = new SQLite.SQLiteCommand("DELETE FROM Categories", fileConnection);
					var keywordDataDeleteCommand = new SQLite.SQLiteCommand("DELETE FROM KeywordData", fileConnection);

					categoriesDeleteCommand.ExecuteNonQuery();
					keywordDataDeleteCommand.ExecuteNonQuery();
				}

				// A page count of -1 copies the whole main database in a single step into the
				// master connection.
				fileConnection.BackupDatabase(_connection, "main", "main", -1, null, 0);
				fileConnection.Close();
			}
			finally
			{
				fileConnection.Dispose();
			}
		}

		private void DeleteOldCachedFiles(string directory, string filePath)
		{
			var filesToDelete = Directory.EnumerateFiles(directory, "WebClassificationDatabase-*.db")
				.Except(new[] {filePath})
				.ToArray();

			foreach (var fileToDelete in filesToDelete)
			{
				File.Delete(fileToDelete);
			}
		}

		public SQLite.SQLiteConnection CreateConnection()
		{
			var connection = new SQLite.SQLiteConnection("Data Source=:memory:");
			connection.Open();

			// Each call snapshots the master as it is now; later copies don't share data with
			// earlier ones.
			_connection.BackupDatabase(connection, "main", "main", -1, null, 0);
			return connection;
		}

		public void Dispose()
		{
			_connection.Dispose();
		}
	}
}
