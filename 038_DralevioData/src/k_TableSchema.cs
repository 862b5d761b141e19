using System;
using System.Collections.Generic;

using Dralevio.Configuration;

namespace Dralevio.Data
{
	/// <summary>A column of a table.</summary>
	public class k_ColumnSchema
	{
		public string ms_Name;

		public k_ColumnSchema(string as_Name)
		{
			ms_Name = as_Name;
		}
	}

	/// <summary>
	/// A table: its name, columns, key column, the map from a record's fields to the columns, and
	/// the records of the table kept by key.
	/// </summary>
	public class k_TableSchema
	{
		private readonly int[] mk_FieldMap;
		private readonly Dictionary<int, object> mk_Records = new Dictionary<int, object>();

		/// <param name="ak_FieldMap">Column index of each record field, -1 for a field with no column.</param>
		public k_TableSchema(string as_TableName, k_ColumnSchema[] ak_Columns, int ai_KeyColumnIndex, int[] ak_FieldMap)
		{
			TableName = as_TableName ?? throw new ArgumentNullException(nameof(as_TableName));
			Columns = ak_Columns ?? throw new ArgumentNullException(nameof(ak_Columns));
			KeyColumnIndex = ai_KeyColumnIndex;
			mk_FieldMap = ak_FieldMap ?? throw new ArgumentNullException(nameof(ak_FieldMap));
		}

		public string TableName { get; }
		public k_ColumnSchema[] Columns { get; }
		public int KeyColumnIndex { get; }

		public int[] GetFieldMap()
		{
			return mk_FieldMap;
		}

		public void AddRecord(int ai_Key, object ak_Record)
		{
			lock (mk_Records)
				mk_Records[ai_Key] = ak_Record;
		}

		public bool TryGetRecord(int ai_Key, out object ak_Record)
		{
			lock (mk_Records)
				return mk_Records.TryGetValue(ai_Key, out ak_Record);
		}

		/// <summary>Forgets the record of a deleted row.</summary>
		public void DeleteRecord(int ai_Key)
		{
			lock (mk_Records)
				mk_Records.Remove(ai_Key);
		}

		public override int GetHashCode()
		{
			return TableName.GetHashCode();
		}

		public override bool Equals(object ak_Other)
		{
			return ak_Other is k_TableSchema lk_Other && lk_Other.TableName == TableName;
		}
	}

	/// <summary>Cache settings of a table, read as a "Cache" entry of the data component's arguments.</summary>
	[ConfigurationElement]
	public class k_CacheSettings
	{
		[ConfigurationProperty("TableName", IsRequired = true)]
		public string TableName { get; set; }
	}

	/// <summary>The cache settings of the tables, by table name.</summary>
	public class k_SchemaCache
	{
		public static readonly k_SchemaCache Instance = new k_SchemaCache();

		private readonly Dictionary<string, k_CacheSettings> mk_Settings = new Dictionary<string, k_CacheSettings>();

		public void AddCacheSettings(string as_TableName, k_CacheSettings ak_Settings)
		{
			lock (mk_Settings)
				mk_Settings[as_TableName] = ak_Settings;
		}

		public bool TryGetCacheSettings(string as_TableName, out k_CacheSettings ak_Settings)
		{
			lock (mk_Settings)
				return mk_Settings.TryGetValue(as_TableName, out ak_Settings);
		}
	}
}
