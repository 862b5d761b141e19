using System;
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// Provide public methods for common database tasks and administration
	/// </summary>
	public class k_DataTools
	{
		private static IDbDataProvider mk_DbDataProvider;
		/// <summary>
		/// Gets or sets a specific connection to use.
		/// </summary>
		public static IDbDataProvider DbDataProvider
		{
			get { return mk_DbDataProvider; }
			set { mk_DbDataProvider = value; }
		}

		/// <summary>
		/// Terminates this instance.
		/// </summary>
		public static void Terminate()
		{
			DbDataProvider = null;
		}

		/// <summary>
		/// Creates a SqlConnection configured with the configured connection string.
		/// </summary>
		/// <returns>The configured connection</returns>
		public static SqlConnection CreateConnection()
		{
			if (DbDataProvider == null)
				throw new InvalidOperationException("DbDataProvider missing");

			return (SqlConnection)mk_DbDataProvider.CreateConnection();
		}
	}
}
