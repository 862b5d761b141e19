/*
 * Wraps one private in-memory SQLite copy of the classification data. Matches(Site) stores the
 * page in Sites and reads KeywordData inside one transaction, pruning orphaned keyword rows before
 * and after. Matches(string) combines exact lookups of every dotted suffix of a domain with
 * wildcard tests against all KeywordData rows, which are cached in _matches. AddCustomKeyword
 * clears that cache so the next domain lookup reloads it. Forbidden categories live in the
 * ForbiddenCategories table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Text.RegularExpressions;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;
using Match = GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification.Match;

namespace GarmeVan.Modules.WebFilter.WebsiteClassification
{
	public class Database : IDisposable
	{
		private readonly SQLiteConnection _connection;
		private List<Match> _matches;
		/// <summary>
		/// Gives each custom keyword of this instance its own Site value: -1, then -2, and so on.
		/// </summary>
		private int _parameterIndex = -1;

		public Database(EncryptedDatabaseFromFile originalDatabase)
		{
			_connection = originalDatabase.CreateConnection();
		}

		/// <summary>
		/// Reads every Categories row inside a transaction and returns them as an array; an empty
		/// table gives an empty array.
		/// </summary>
		public string[] AllCategories
		{
			get
			{
				var list = new List<string>();
				using (var transaction = _connection.BeginTransaction())
				{
					var reader =
						new SQLiteCommand("SELECT Category FROM Categories", _connection, transaction).ExecuteReader();
					while (reader.Read())
					{
						var name = (string) reader[0];
						list.Add(name);
					}
					reader.Close();

					transaction.Commit();
				}

				return list.ToArray();
			}
		}

		public string[] ForbiddenWebSiteClassificationCategories
		{
			get
			{
				var list = new List<string>();
				using (var transaction = _connection.BeginTransaction())
				{
					var reader =
						new SQLiteCommand("SELECT Category FROM ForbiddenCategories", _connection, transaction).ExecuteReader();
					while (reader.Read())
					{
						var name = reader.GetString(0);
						list.Add(name);
					}
					reader.Close();

					transaction.Commit();
				}

				// The setter always stores "/" and "" itself, so they are hidden here; List.Remove
				// drops only the first occurrence of each.
				list.Remove("/");
				list.Remove("");

				return list.ToArray();
			}

			set
			{
				// Replaces the whole table in one transaction; if value is null the foreach throws
				// and the transaction is disposed uncommitted, rolling back the delete.
				using (var transaction = _connection.BeginTransaction())
				{
					new SQLiteCommand("DELETE FROM ForbiddenCategories", _connection, transaction).ExecuteNonQuery();

					var addCategoryCommand = new SQLiteCommand("INSERT INTO ForbiddenCategories (Category) VALUES (?)",
						_connection, transaction);

					addCategoryCommand.Parameters.Add(new SQLiteParameter("param", ""));
					addCategoryCommand.Parameters.Add(new SQLiteParameter("param", (object) 255));
					addCategoryCommand.ExecuteNonQuery();

					addCategoryCommand.Parameters.Clear();
					addCategoryCommand.Parameters.Add(new SQLiteParameter("param", "/"));
					addCategoryCommand.Parameters.Add(new SQLiteParameter("param", (object) 1));
					addCategoryCommand.ExecuteNonQuery();

					foreach (var category in value)
					{
						addCategoryCommand.Parameters.Clear();
						addCategoryCommand.Parameters.Add(new SQLiteParameter("param", category));
						addCategoryCommand.Parameters.Add(new SQLiteParameter("param", (object) 0));
						addCategoryCommand.ExecuteNonQuery();
					}

					transaction.Commit();
				}
			}
		}

		/// <summary>
		/// Prunes orphans, then inserts the site (INSERT OR IGNORE skips a duplicate), then reads
		/// the rows, all before the commit.
		/// </summary>
		public IEnumerable<Match> Matches(Site site)
		{
			using (var transaction = _connection.BeginTransaction())
			{
				RemoveUnusedMatches(transaction);
				AddSite(transaction, site);
				var command = new SQLiteCommand("SELECT Site,Keyword,Category,IsRegex,Options FROM KeywordData",
					_connection, transaction);
				var reader = command.ExecuteReader();
				// ParseMatches reads every row and closes the reader, so the later DELETE can run
				// on the same connection.
				var result = ParseMatches(reader);
				RemoveUnusedMatches(transaction);

				transaction.Commit();
				return result;
			}
		}

		public void AddCustomKeyword(string keyword, bool block, bool parseTitle, bool parseMetaTag, bool parseUrl,
			bool parseBody)
		{
			_ = AllCategories;
			using (var transaction = _connection.BeginTransaction())
			{
				var parsedKeyword = keyword.Replace('*', '%');
				var parsedKey = "%" + keyword + "%";
				var command = new SQLiteCommand(
					"INSERT OR REPLACE INTO KeywordData (Site,Keyword,IsRegex,Category,ParseUrl,ParseTitle,ParseMetaTag,ParseBody) VALUES (?,?,?,?,?,?,?,?)",
					_connection, transaction);
				command.Parameters.Add(new SQLiteParameter("param", _parameterIndex--));
				command.Parameters.Add(new SQLiteParameter("param", keyword));
				command.Parameters.Add(new SQLiteParameter("param", (object) 0));
				command.Parameters.Add(new SQLiteParameter("param", block ? 2 : 1));
				command.Parameters.Add(new SQLiteParameter("param", parseUrl ? 1 : 0));
				command.Parameters.Add(new SQLiteParameter("param", parseTitle ? 1 : 0));
				command.Parameters.Add(new SQLiteParameter("param", parseMetaTag ? 1 : 0));
				command.Parameters.Add(new SQLiteParameter("param", parseBody ? 1 : 0));
				command.Parameters.Add(new SQLiteParameter("param", parsedKeyword));
				command.Parameters.Add(new SQLiteParameter("param", parsedKey));
				command.ExecuteNonQuery();
				transaction.Commit();
				// Drops the cached row list so RegExMatches reloads it, including the new keyword.
				_matches = null;
			}
		}

		private void RemoveUnusedMatches(SQLiteTransaction transaction)
		{
			// Site 0 rows are kept; any other row whose Site has no matching Sites ID is deleted.
			const string cmd = "DELETE FROM KeywordData WHERE Site<>0 AND Site NOT IN (SELECT ID from Sites)";
			new SQLiteCommand(cmd, _connection, transaction).ExecuteNonQuery();
		}

		private void AddSite(SQLiteTransaction transaction, Site site)
		{
			const string cmd = "INSERT OR IGNORE INTO Sites (Domain,Url,Title,Keys,Body) VALUES (?,?,?,?,?)";
			var command = new SQLiteCommand(cmd, _connection, transaction);
			command.Parameters.Add(new SQLiteParameter("param", site.Domain));
			command.Parameters.Add(new SQLiteParameter("param", site.Url));
			command.Parameters.Add(new SQLiteParameter("param", site.Title));
			command.Parameters.Add(new SQLiteParameter("param", site.MetaKeys));
			command.Parameters.Add(new SQLiteParameter("param", site.Body));
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Column 3 value 1 sets isWildcard and 0 sets isRegEx, so any other value sets neither;
		/// Options is true only when it equals 1.
		/// </summary>
		private List<Match> ParseMatches(SQLiteDataReader reader)
		{
			var matches = new List<Match>();
			while (reader.Read())
			{
				var site = reader.GetString(0);
				var keyword = reader.GetString(1);
				var category = reader.GetString(2);
				var optionInt = reader.GetInt32(3);
				var isWildcard = optionInt == 1;
				var isRegEx = optionInt == 0;
				var options = reader.GetInt32(4) == 1;
				var match = new Match(site, keyword, category, isWildcard, isRegEx, options);
				matches.Add(match);
			}

			reader.Close();
			return matches;
		}

		/// <summary>
		/// An empty domain skips the suffix query but is still tested against every cached keyword.
		/// </summary>
		public IEnumerable<Match> Matches(string domain)
		{
			var result = SuffixMatches(domain);
			foreach (var match in RegExMatches())
			{
				// The keyword is escaped and each "*" becomes ".*", unanchored and
				// case-insensitive; "ads*" becomes "ads.*" and matches "myads.example.com".
				if (!Regex.IsMatch(domain, Regex.Escape(match.Keyword).Replace(@"\*", ".*"), RegexOptions.IgnoreCase))
				{
					continue;
				}

				result.Add(match);
			}

			return result;
		}

		private List<Match> RegExMatches()
		{
			if (_matches == null)
			{
				var reader = new SQLiteCommand("SELECT Site,Keyword,Category,IsRegex,Options FROM KeywordData", _connection)
					.ExecuteReader();
				_matches = ParseMatches(reader);
			}

			return _matches;
		}

		/// <summary>
		/// For "a.b.com" the suffixes are "a.b.com", "b.com" and "com"; empty labels from doubled
		/// dots are dropped first.
		/// </summary>
		private List<Match> SuffixMatches(string domain)
		{
			if (domain.Length == 0)
			{
				return new List<Match>();
			}

			var parts = domain.Split(new[] {"."}, StringSplitOptions.RemoveEmptyEntries);
			var result = new string[parts.Length];
			for (var i = 0; i < parts.Length; i++)
			{
				var sb = new StringBuilder();
				for (var j = i; j < parts.Length; j++)
				{
					if (j > i)
					{
						sb.Append('.');
					}

					sb.Append(parts[j]);
				}

				result[i] = sb.ToString();
			}

			var command = new SQLiteCommand(
				"SELECT Site,Keyword,Category,IsRegex,Options FROM KeywordData WHERE IsWildcard=0 AND Keyword IN (" +
				CreateQuestionCategories(result.Length) + ")", _connection);

			for (var i = 0; i < result.Length; i++)
			{
				command.Parameters.Add(new SQLiteParameter("param" + i, result[i]));
			}

			var reader = command.ExecuteReader();
			return ParseMatches(reader);
		}

		/// <summary>
		/// Builds one "?" per parameter, comma-separated; count 3 gives "?,?,?", and count 0 or
		/// less gives an empty string.
		/// </summary>
		private string CreateQuestionCategories(int count)
		{
			var sb = new StringBuilder();
			if (count > 0)
			{
				var pindex = 0;
				sb.Append("?");
				var ii = count - 1;
				while (ii > 0)
				{
					sb.Append(",?");
					ii--;
					pindex++;
				}
			}

			return sb.ToString();
		}

		public void Dispose()
		{
			// Prunes orphaned rows with no transaction, then closes the in-memory connection,
			// discarding its data.
			RemoveUnusedMatches(null);
			_connection.Dispose();
		}
	}
}
