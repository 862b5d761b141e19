using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using System.Text;

using Dralevio.Collections.Specialized;
using Dralevio.Common;

namespace Dralevio.Data
{
	/// <summary>
	/// k_DataRecord represents a row of a database table. Also contains the SQL statements accessing the database.
	/// </summary>
	public class k_DataRecord
	{
		/// <summary>
		/// The record's key value name.
		/// </summary>
		internal string ms_KeyColumn;
		/// <summary>
		/// The array index of the key value.
		/// </summary>
		protected int mi_KeyField;
		/// <summary>
		/// The schema describing the table.
		/// </summary>
		protected readonly k_TableSchema mk_Schema;
		/// <summary>
		/// The value of the record's key.
		/// </summary>
		private int mi_Key;
		/// <summary>
		/// The field values.
		/// </summary>
		private object[] mk_Data;
		/// <summary>
		/// The fields changed since the last select.
		/// </summary>
		private k_BitSet64 mk_DirtyFields;
		/// <summary>
		/// Unique hash value of the current record. Makes records of different tables unique even with the same key value (_Key)
		/// </summary>
		/// <param name="ai_RecordKey"></param>
		/// <param name="ai_TableHashCode"></param>
		/// <returns></returns>
		public static int GetKey(int ai_RecordKey, int ai_TableHashCode)
		{
			return ai_TableHashCode << 16 ^ ai_RecordKey;
		}

		public static int GetKey(int ai_RecordKey, k_TableSchema ak_Schema)
		{
			return ak_Schema.GetHashCode() << 16 ^ ai_RecordKey;
		}

		public static int GetKey(int ai_RecordKey, string as_TableName)
		{
			return as_TableName.GetHashCode() << 16 ^ ai_RecordKey;
		}

		/// <summary>
		/// Initialize the new instance of the <see cref="k_DataRecord"/> class.
		/// </summary>
		/// <param name="ai_Idx">Primary key of the table</param>
		/// <param name="ak_Schema">k_TableSchema instance used to describe the table</param>
		/// <param name="ab_ManualSelect">Indicates if the table is loaded immediately (false) or selected later.</param>
		public k_DataRecord(int ai_Idx, k_TableSchema ak_Schema, bool ab_ManualSelect) : this(ak_Schema)
		{
			SetKey(ai_Idx);
			if (!ab_ManualSelect)
			{
				if (!Select())
				{
					throw new k_RecordNotFoundException(ak_Schema.TableName, this._Key);
				}
			}
		}

		/// <summary>
		/// Initialize the new instance of the <see cref="k_DataRecord"/> class.
		/// </summary>
		/// <param name="ak_Schema">k_TableSchema instance used to describe the table</param>
		public k_DataRecord(k_TableSchema schema)
		{
			if (schema == null)
				throw new ArgumentNullException("schema");

			mk_Schema = schema;

			mk_Data = new object[this.FieldMap.Length];
			mk_DirtyFields = new k_BitSet64(0ul);

			if (mk_Schema.KeyColumnIndex >= 0)
			{
				ms_KeyColumn = mk_Schema.Columns[mk_Schema.KeyColumnIndex].ms_Name;
				mi_KeyField = Array.IndexOf(FieldMap, mk_Schema.KeyColumnIndex);
			}
			else
			{
				mi_KeyField = -1;
			}
			SetKey(-1);
			mr_LastSelect = DateTime.MinValue;
		}

		/// <summary>
		/// Gets the _Schema property.
		/// </summary>
		public k_TableSchema Schema
		{
			get { return mk_Schema; }
		}

		/// <summary>
		/// Gets the _Key property. (Value of the primary key of the table.)
		/// </summary>
		public int _Key
		{
			get
			{
				if (mi_KeyField < 0)
					return mi_Key;
				return (int)mk_Data[mi_KeyField];
			}
		}

		protected void SetKey(int ai_Idx)
		{
			if (mi_KeyField >= 0)
			{
				mk_Data[mi_KeyField] = ai_Idx;
			}
			mi_Key = ai_Idx;
		}

		/// <summary>
		/// The time the struct has been read from the database.
		/// </summary>
		protected DateTime mr_LastSelect;
		/// <summary>
		/// Returns the time since the struct has been read from the database.
		/// </summary>
		public TimeSpan Age
		{
			get { return DateTime.UtcNow - mr_LastSelect; }
		}

		/// <summary>
		/// Gets the FieldMap property.
		/// </summary>
		public int[] FieldMap
		{
			get { return mk_Schema.GetFieldMap(); }
		}

		#region Read/Write Fields
		/// <summary>
		/// Indexer for data access. Index uses internal array order not SQL data order.
		/// </summary>
		public object this[int ai_Field]
		{
			get
			{
				return mk_Data[ai_Field];
			}
			set
			{
				lock (this)
				{
					mk_Data[ai_Field] = value;
					mk_DirtyFields[ai_Field] = true;
				}
			}
		}

		/// <summary>
		/// Indexer for data access.
		/// </summary>
		public object this[Enum ae_Field]
		{
			get
			{
				return this[Convert.ToInt32(ae_Field)];
			}
			set
			{
				this[Convert.ToInt32(ae_Field)] = value;
			}
		}

		/// <summary>
		/// Resets the dirty fields list.
		/// Used internally
		/// </summary>
		internal void CleanUp()
		{
			lock (this)
			{
				mk_DirtyFields.Clear();
			}
		}

		/// <summary>
		/// CmpAndSet but also sets the fields DBNull if needed.
		/// </summary>
		/// <param name="ai_Field">Array idx of the field</param>
		/// <param name="ak_Value">The new value</param>
		/// <returns>true if field is value was different </returns>
		public bool CmpNSet(int ai_Field, object ak_Value)
		{
			if (object.Equals(ak_Value, mk_Data[ai_Field]))
				return false;

			// Value != old value

			if (ak_Value.IsDbNull() && mk_Data[ai_Field].IsDbNull())
				return false;

			this[ai_Field] = ak_Value.ToDbNull();
			return true;
		}

		/// <summary>
		/// Indexer for data access.
		/// </summary>
		public bool CmpNSet(Enum ae_Field, object ak_Value)
		{
			return CmpNSet(Convert.ToInt32(ae_Field), ak_Value);
		}

		/// <summary>
		/// Indicates if a field is NULL.
		/// </summary>
		/// <param name="idx">Array index of the desired field</param>
		/// <returns>true is field is NULL</returns>
		public bool IsNull(int ai_Field)
		{
			return mk_Data[ai_Field].IsDbNull();
		}

		/// <summary>
		/// Indicates if a field is NULL.
		/// </summary>
		/// <param name="ae_Field">Enum representation of the field</param>
		/// <returns>true is field is NULL</returns>
		public bool IsNull(Enum ae_Field)
		{
			return IsNull(Convert.ToInt32(ae_Field));
		}

		/// <summary>
		/// SetDBNull...
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public void SetDBNull(int ai_Field)
		{
			mk_Data[ai_Field] = System.DBNull.Value;
			mk_DirtyFields[ai_Field] = true;
		}

		/// <summary>
		/// SetDBNull...
		/// </summary>
		/// <param name="ae_Field"></param>
		/// <returns></returns>
		public void SetDBNull(Enum ae_Field)
		{
			SetDBNull(Convert.ToInt32(ae_Field));
		}

		/// <summary>
		/// IsDefined...
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public bool IsDefined(int ai_Field)
		{
			return mk_Data[ai_Field].IsNotDbNull();
		}

		/// <summary>
		/// IsDefined...
		/// </summary>
		/// <param name="ae_Field"></param>
		/// <returns></returns>
		public bool IsDefined(Enum ae_Field)
		{
			return IsDefined(Convert.ToInt32(ae_Field));
		}
		#endregion

		#region Select/Update/Insert/Delete
		/// <summary>
		/// Reads all the data from a SqlDataReader. 
		/// CleanUp the dirty fields list if overwriting
		/// </summary>
		/// <param name="ak_Reader">SqlDataReader initialized with a result set containing the needed fields and rows</param>
		/// <param name="ab_Overwrite">if ds data should overwrite existing value, false only fills empty fileds</param>
		public bool Select(SqlDataReader ak_Reader, bool ab_Overwrite)
		{
			if (!ak_Reader.HasRows || ak_Reader.IsClosed)
				return false;

			for (int i = 0; i < mk_Data.Length; ++i)
			{
				int idx = this.FieldMap[i];
				if (idx != -1 && idx < mk_Schema.Columns.Length)
				{
					try
					{
						if (ab_Overwrite || !mk_DirtyFields[i])
						{
							mk_Data[i] = ak_Reader[mk_Schema.Columns[idx].ms_Name];
						}
					}
					catch (IndexOutOfRangeException)
					{
					}
				}
			}

			// pk value
			if (ms_KeyColumn != null)
			{
				try
				{
					SetKey((int)ak_Reader[ms_KeyColumn]);
				}
				catch (IndexOutOfRangeException)
				{
					throw new Exception("Primary key value missing");
				}
			}
			mr_LastSelect = DateTime.UtcNow;
			// nothing changed, update data from db
			if (ab_Overwrite) CleanUp();
			return true;
		}

		/// <summary>
		/// Reads only the specified fields from a SqlDataReader. It is the caller's responsibility to make sure the reader object contains exactly the specified fields.
		/// Marks the fields read as clean if overwriting; other fields keep their dirty flags.
		/// </summary>
		/// <param name="ak_Reader">SqlDataReader initialized with a result set containing the needed fields and rows</param>
		/// <param name="ab_Overwrite">if ds data should overwrite existing value, false only fills empty fileds</param>
		/// <param name="ak_ReaderFields">Array of the desired fileds</param>
		public bool Select(SqlDataReader ak_Reader, bool ab_Overwrite, params int[] ak_ReaderFields)
		{
			if (ak_ReaderFields.Length == 0)
				return Select(ak_Reader, ab_Overwrite);

			if (!ak_Reader.HasRows || ak_Reader.IsClosed)
				return false;

			for (int i = 0; i < ak_ReaderFields.Length; ++i)
			{
				int idx = ak_ReaderFields[i];
				if (idx != -1)
				{
					try
					{
						if (ab_Overwrite || !mk_DirtyFields[idx])
						{
							mk_Data[idx] = ak_Reader[i];
							mk_DirtyFields[idx] = false;
						}
					}
					catch (IndexOutOfRangeException)
					{
					}
				}
			}

			// pk value
			if (ms_KeyColumn != null)
			{
				try
				{
					SetKey((int)ak_Reader[ms_KeyColumn]);
				}
				catch (IndexOutOfRangeException)
				{
					throw new Exception("Primary key value missing");
				}
			}
			mr_LastSelect = DateTime.UtcNow;
			return true;
		}

		public bool Select(SqlDataReader ak_Reader, bool ab_Overwrite, params Enum[] ak_ReaderFields)
		{
			return this.Select(ak_Reader, ab_Overwrite, ak_ReaderFields.ToInt32Array());
		}

		/// <summary>
		/// Reads only the specified fields from the database (Select). If no field is specified, all the fields of the k_DataRecord are read.
		/// </summary>
		/// <param name="ak_Fields">Array of the desired fields</param>
		public bool Select(params int[] ak_Fields)
		{
			lock (this)
			{
				int[] fieldMap = GetFieldMap(ak_Fields);
				string columnsWithCommas = GetColumnsWithCommas(fieldMap);

				using (k_SqlCon Connection = new k_SqlCon())
				{
					using (SqlDataReader reader = CreateSelectSqlCommand(columnsWithCommas, Connection).ExecuteReader(System.Data.CommandBehavior.SingleRow))
					{
						if (reader.Read())
						{
							UpdateFromReader(ak_Fields, fieldMap, reader);
							return true;
						}
					}
				}
			}
			return false;
		}

		private SqlCommand CreateSelectSqlCommand(string columnsWithCommas, k_SqlCon Connection)
		{
			SqlCommand command = Connection.CreateCommand(GetSelectSqlCommandString(columnsWithCommas));
			command.Parameters.AddWithValue("@KeyValue", _Key);
			return command;
		}

		private void UpdateFromReader(int[] fields, int[] fieldMap, SqlDataReader reader)
		{
			var readerIdx = 0;
			for (int i = 0; i < mk_Data.Length; ++i)
			{
				if (fieldMap[i] != -1)
				{
					mk_Data[i] = reader[readerIdx++];
				}
			}
			if (fields.Length == 0)
			{
				mr_LastSelect = DateTime.UtcNow;
				CleanUp();
			}
			else
			{
				for (int i = 0; i < mk_Data.Length; ++i)
				{
					if (fieldMap[i] != -1)
					{
						mk_DirtyFields[i] = false;
					}
				}
			}
		}

		private string GetSelectSqlCommandString(string columnsWithCommas)
		{
			StringBuilder sqlCommand = new StringBuilder(27 + columnsWithCommas.Length + mk_Schema.TableName.Length + ms_KeyColumn.Length);
			sqlCommand.Append("SELECT ");
			sqlCommand.Append(columnsWithCommas);
			sqlCommand.Append(" FROM [");
			sqlCommand.Append(mk_Schema.TableName);
			sqlCommand.Append("] WHERE ");
			sqlCommand.Append(ms_KeyColumn);
			sqlCommand.Append("=@KeyValue");
			return sqlCommand.ToString();
		}

		private string GetColumnsWithCommas(int[] fieldMap)
		{
			StringBuilder columnsWithCommas = new StringBuilder(128);
			foreach (int idx in fieldMap)
			{
				if (idx != -1)
				{
					if (columnsWithCommas.Length > 0)
					{
						columnsWithCommas.Append(", ");
					}
					columnsWithCommas.Append(mk_Schema.Columns[idx].ms_Name);
				}
			}
			return columnsWithCommas.ToString();
		}

		private int[] GetFieldMap(int[] fieldIndexes)
		{
			var retVal = FieldMap;
			if (fieldIndexes.Length != 0)
			{
				retVal = new int[FieldMap.Length];
				for (int i = 0; i < retVal.Length; i++)
				{
					retVal[i] = -1;
				}
				foreach (int index in fieldIndexes)
				{
					retVal[index] = FieldMap[index];
				}
			}
			return retVal;
		}

		/// <summary>
		/// Shortcut overload for "Select(int[] Fields)".
		/// </summary>
		/// <param name="ak_Fields">Array of Enum representations of the desired fields to select</param>
		public bool Select(Enum[] ak_Fields)
		{
			return this.Select(ak_Fields.ToInt32Array());
		}

		/// <summary>
		/// Test if struct has any changed fields to be updated.
		/// </summary>
		public bool HasAnyChanged
		{
			get { return mk_DirtyFields.HasAnySet; }
		}

		/// <summary>
		/// Test if the field has been modified
		/// </summary>
		/// <param name="ai_Field">Array idx of the field</param>
		/// <returns>true if the field has been changed</returns>
		public bool IsChanged(int ai_Field)
		{
			return mk_DirtyFields[ai_Field];
		}

		/// <summary>
		/// Shortcut overload for IsChanged(int idx).
		/// </summary>
		/// <param name="ae_Field">Enum representation of the field</param>
		/// <returns></returns>
		public bool IsChanged(Enum ae_Field)
		{
			return IsChanged(Convert.ToInt32(ae_Field));
		}

		/// <summary>
		/// Tests if all the desired fields have been changed
		/// </summary>
		/// <param name="ak_Fields">Array of the field idx's to test</param>
		/// <returns>true if all the desired fields have been changed</returns>
		public bool AreAllChanged(params int[] ak_Fields)
		{
			return mk_DirtyFields.AreAllSet(ak_Fields);
		}

		/// <summary>
		/// Shortcut overload for AreAllChanged(int[] fields).
		/// </summary>
		/// <param name="ak_Fields">Array of the Enum field representations to test</param>
		/// <returns>true if all the desired fields have been changed</returns>
		public bool AreAllChanged(Enum[] ak_Fields)
		{
			return this.AreAllChanged(ak_Fields.ToInt32Array());
		}

		/// <summary>
		/// Tests if any of the desired fields have been changed.
		/// </summary>
		/// <param name="ak_Fields">Array of the Enum field representaion to test</param>
		/// <returns>true if one of the desired fields has been changed</returns>
		public bool IsAnyChanged(params int[] ak_Fields)
		{
			return mk_DirtyFields.IsAnySet(ak_Fields);
		}

		/// <summary>
		/// Shortcut overload for IsAnyChanged(int[] fields).
		/// </summary>
		/// <param name="ak_Fields">Array of the Enum field representations to test</param>
		/// <returns>true if one of the desired fields has been changed</returns>
		public bool IsAnyChanged(Enum[] ak_Fields)
		{
			return this.IsAnyChanged(ak_Fields.ToInt32Array());
		}

		/// <summary>
		/// Updates a row in the database (Update).
		/// </summary>
		/// <returns>True if updated ok else False</returns>
		public bool Update()
		{
			lock (this)
			{
				if (mk_DirtyFields.HasNoneSet)
					return true;

				using (k_SqlCon lk_Con = new k_SqlCon())
				{
					SqlCommand lk_Cmd = lk_Con.CreateCommand(null);
					StringBuilder columns = new StringBuilder(96);

					foreach (int idx in mk_DirtyFields.IndexesSet)
					{
						// Unmap the idx
						int schemaIndex = this.FieldMap[idx];
						if (schemaIndex == -1)
							continue;

						object oValue = mk_Data[idx];

						// Ignore non initilized fields
						if (oValue == null)
							continue;

						if (columns.Length > 0)
						{
							columns.Append(", ");
						}

						string column = mk_Schema.Columns[schemaIndex].ms_Name;
						if (oValue == System.DBNull.Value)
						{
							columns.Append(column);
							columns.Append("=NULL");
							continue;
						}

						string parameter = '@' + column;
						columns.Append(column);
						columns.Append('=');
						columns.Append(parameter);
						var lk_Param = lk_Cmd.Parameters.AddWithValue(parameter, oValue);
						if (lk_Param.DbType == System.Data.DbType.AnsiString) lk_Param.DbType = System.Data.DbType.String;
					}

					if (columns.Length == 0)
						return true;

					StringBuilder lk_SqlCommand = new StringBuilder(26 + columns.Length + ms_KeyColumn.Length + mk_Schema.TableName.Length);
					lk_SqlCommand.Append("UPDATE [");
					lk_SqlCommand.Append(mk_Schema.TableName);
					lk_SqlCommand.Append("] SET ");
					lk_SqlCommand.Append(columns.ToString());
					lk_SqlCommand.Append(" WHERE ");
					lk_SqlCommand.Append(ms_KeyColumn);
					lk_SqlCommand.Append("=@KeyValue");
					lk_Cmd.CommandText = lk_SqlCommand.ToString();

					lk_Cmd.Parameters.AddWithValue("@KeyValue", _Key);

					if (lk_Cmd.ExecuteNonQuery() > 0) // returns the number of rows affected
					{
						Select();
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Inserts a new row into the database (Insert).
		/// </summary>
		/// <returns>True if field has been inserted ok else False</returns>
		public bool Insert()
		{
			lock (this)
			{
				using (k_SqlCon lk_Con = new k_SqlCon())
				{
					SqlCommand lk_Cmd = lk_Con.CreateCommand(null);
					StringBuilder columns = new StringBuilder(128);
					StringBuilder values = new StringBuilder(128);

					for (int i = 0; i < mk_Data.Length; ++i)
					{
						// Unmap field
						int idx = this.FieldMap[i];
						if (idx == -1)
							continue;

						object oValue = mk_Data[i];

						// Ignore non initilized fields
						if (oValue == null)
							continue;

						string column = mk_Schema.Columns[idx].ms_Name;
						string parameter = '@' + column;

						if (columns.Length > 0)
						{
							columns.Append(", ");
						}
						columns.Append(column);

						if (values.Length > 0)
						{
							values.Append(", ");
						}
						values.Append(parameter);

						lk_Cmd.Parameters.AddWithValue(parameter, oValue);
					}

					StringBuilder lk_SqlCommand = new StringBuilder(59 + mk_Schema.TableName.Length + columns.Length + values.Length);
					lk_SqlCommand.Append("INSERT INTO [");
					lk_SqlCommand.Append(mk_Schema.TableName);
					lk_SqlCommand.Append(']');
					if (values.Length > 0)
					{
						lk_SqlCommand.Append(" (");
						lk_SqlCommand.Append(columns.ToString());
						lk_SqlCommand.Append(") VALUES (");
						lk_SqlCommand.Append(values.ToString());
						lk_SqlCommand.Append(')');
					}
					else
					{
						lk_SqlCommand.Append(" DEFAULT VALUES");
					}
					// get ident (do not use @@identity, it returns scope unsafe return val)
					SqlParameter outIdParm = null;
					if (mi_KeyField < 0)
					{
						lk_SqlCommand.Append("; SELECT @KeyValue=SCOPE_IDENTITY()");
						outIdParm = lk_Cmd.Parameters.Add("@KeyValue", System.Data.SqlDbType.Int, 4);
						outIdParm.Direction = System.Data.ParameterDirection.Output;
					}
					lk_Cmd.CommandText = lk_SqlCommand.ToString();

					// returns the number of rows affected
					if (lk_Cmd.ExecuteNonQuery() > 0)
					{
						if (outIdParm != null)
						{
							// cmd successful, set the pk value
							SetKey((int)outIdParm.Value);
						}
						// catch synchronous data and defaults (this also fixes a timespan problem)
						if (Select())
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Deletes the instance of the table from the database (Delete).
		/// </summary>
		/// <returns>True if successfully deleted</returns>
		public virtual bool Delete()
		{
			int oldKey = this._Key;
			bool deleted = false;
			lock (this)
			{
				using (k_SqlCon lk_Con = new k_SqlCon())
				{
					string lk_SqlCommand = "DELETE FROM [" + mk_Schema.TableName + "] WHERE " + ms_KeyColumn + "=@KeyValue";
					SqlCommand lk_Cmd = lk_Con.CreateCommand(lk_SqlCommand);
					lk_Cmd.Parameters.AddWithValue("@KeyValue", _Key);
					// returns the number of rows affected
					if (lk_Cmd.ExecuteNonQuery() > 0)
					{
						SetKey(-1);
						deleted = true;
					}
				}
			}
			mk_Schema.DeleteRecord(oldKey);
			return deleted;
		}

		/// <summary>
		/// Write value to cache that belongs to this data record and will expire with it.
		/// (The value will be linked to the _Key of the record.)
		/// </summary>
		/// <param name="name">Name of the value</param>
		/// <param name="value">The actual value</param>
		public void WriteToCache(string name, object value, TimeSpan expirationAge)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("'name' is null or empty");
			}
			if (expirationAge.Ticks <= 0)
			{
				throw new ArgumentException("'expirationAge' is invalid.");
			}
			lock (mk_Data)
			{
				//If there is no cache yet, so make one
				if (cache == null)
					cache = new Tuple<string, object, DateTimeOffset>[] { new Tuple<string, object, DateTimeOffset>(name, value, DateTimeOffset.UtcNow.Add(expirationAge)) };
				else
				{
					for (int i = 0; i < cache.Length; i++)
					{
						//effectivly update the value of this entry
						if (cache[i].Item1 == name)
						{
							cache[i] = new Tuple<string, object, DateTimeOffset>(name, value, DateTimeOffset.UtcNow.Add(expirationAge));
							return;
						}
					}
					//resize the array!
					var old = cache;
					cache = new Tuple<string, object, DateTimeOffset>[old.Length + 1];
					for (int i = 0; i < old.Length; i++)
						cache[i] = old[i];
					cache[old.Length] = new Tuple<string, object, DateTimeOffset>(name, value, DateTimeOffset.UtcNow.Add(expirationAge));
				}
			}
		}


		private Tuple<string, object, DateTimeOffset>[] cache = null;

		/// <summary>
		/// Read a value from cache that belongs to this data record.
		/// (The value is linked to the _Key of the record.)
		/// </summary>
		/// <param name="name">Name of the value</param>
		/// <param name="defValue">Default value returned if the cache is empty</param>
		/// <returns>the value</returns>
		public object ReadFromCache(string name, object defValue)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("'name' is null or empty");
			}
			lock (mk_Data)
			{
				//If there is no cache yet, return default
				if (cache == null)
					return defValue;
				for (int i = 0; i < cache.Length; i++)
				{
					if (cache[i].Item1 == name)
					{
						return cache[i].Item3 > DateTimeOffset.UtcNow ? cache[i].Item2 : defValue;
					}
				}
				//Nothing stored for this name so return default
				return defValue;
			}
		}

		#endregion
		public override bool Equals(object obj)
		{
			if (this == obj)
				return true;
			k_DataRecord dataRecord = obj as k_DataRecord;
			if (dataRecord == null)
				return false;
			return object.Equals(mk_Schema, dataRecord.mk_Schema) && this._Key == dataRecord._Key;
		}

		public override int GetHashCode()
		{
			return GetKey(_Key, mk_Schema);
		}
	}

}
