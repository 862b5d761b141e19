using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// Creates connections to the configured database.
	/// </summary>
	public interface IDbDataProvider
	{
		DbConnection CreateConnection();
	}

	/// <summary>
	/// Creates SQL Server connections from the named default connection string setting.
	/// </summary>
	public class k_DbDataProvider : IDbDataProvider
	{
		private readonly Dictionary<string, k_ConnectionStringSetting> mk_Items;
		private readonly string ms_DefaultName;

		public k_DbDataProvider(Dictionary<string, k_ConnectionStringSetting> ak_Items, string as_DefaultName)
		{
			mk_Items = ak_Items ?? throw new ArgumentNullException(nameof(ak_Items));
			ms_DefaultName = as_DefaultName ?? string.Empty;
		}

		public DbConnection CreateConnection()
		{
			if (!mk_Items.TryGetValue(ms_DefaultName, out var lk_Setting))
				throw new InvalidOperationException("Connection string \"" + ms_DefaultName + "\" is not configured");
			return new SqlConnection(lk_Setting.ConnectionString);
		}
	}

	/// <summary>
	/// An open connection from k_DataTools.CreateConnection, closed on dispose.
	/// </summary>
	public sealed class k_SqlCon : IDisposable
	{
		private readonly SqlConnection mk_Connection;

		public k_SqlCon()
		{
			mk_Connection = k_DataTools.CreateConnection();
			mk_Connection.Open();
		}

		/// <summary>A command on this connection; the text may be set later.</summary>
		public SqlCommand CreateCommand(string as_Sql)
		{
			SqlCommand lk_Command = mk_Connection.CreateCommand();
			if (as_Sql != null)
				lk_Command.CommandText = as_Sql;
			return lk_Command;
		}

		public void Dispose()
		{
			mk_Connection.Dispose();
		}
	}
}
