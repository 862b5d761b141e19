using System;
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// A RecordNotFoundException class to indicated that a specific database record could not be found; 
	/// </summary>
	public class k_RecordNotFoundException : Exception
	{
		private readonly string ms_Table;
		private readonly int mi_Idx;

		/// <summary>
		/// Builds a new k_RecordNotFoundException.
		/// </summary>
		/// <param name="as_Table">The table where the record could not be found</param>
		/// <param name="ai_Idx">The idx that could not be found</param>
		public k_RecordNotFoundException(string as_Table, int ai_Idx) : this(String.Format("Record with idx {1} not found in the table {0}.", as_Table, ai_Idx), as_Table, ai_Idx)
		{
		}

		/// <summary>
		/// Builds a new k_RecordNotFoundException.
		/// </summary>
		/// <param name="as_Message">Message describing the exception</param>
		/// <param name="as_Table">The table where the record could not be found</param>
		/// <param name="ai_Idx">The idx that could not be found</param>
		public k_RecordNotFoundException(string as_Message, string as_Table, int ai_Idx) : base(as_Message)
		{
			ms_Table = as_Table;
			mi_Idx = ai_Idx;
		}

		/// <summary>
		/// The name of the database table.
		/// </summary>
		public string TableName
		{
			get { return ms_Table; }
		}

		/// <summary>
		/// The key of the database record.
		/// </summary>
		public int Idx
		{
			get { return mi_Idx; }
		}
	}
}
