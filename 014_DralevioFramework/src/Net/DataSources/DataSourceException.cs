using System;

namespace Dralevio.Framework.Net.DataSources
{
	/// <summary>
	/// Exception class to be passed to data source processed event.
	/// </summary>
	public class DataSourceException : Exception
	{
		/// <summary>
		/// Inits the object
		/// </summary>
		public DataSourceException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Inits the object
		/// </summary>
		public DataSourceException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

}
