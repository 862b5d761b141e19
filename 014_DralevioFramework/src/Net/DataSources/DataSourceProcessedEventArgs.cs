using System;
using Microsoft;

namespace Dralevio.Framework.Net.DataSources
{
	/// <summary>
	/// Enumerates event arguments to be passed to <see cref="IDataSource.Changed" />.
	/// </summary>
	public class DataSourceProcessedEventArgs : EventArgs
	{
		/// <summary>
		/// Inits the object
		/// </summary>
		public DataSourceProcessedEventArgs(IDataSource source, object responseData)
		{
			Requires.NotNull(source, nameof(source));

			Requires.NotNull(responseData, nameof(responseData));

			this.Source = source;
			this.ResponseData = responseData;
		}

		/// <summary>
		/// Inits the object
		/// </summary>
		public DataSourceProcessedEventArgs(IDataSource source, DataSourceException ex)
		{
			Requires.NotNull(source, nameof(source));
			Requires.NotNull(ex, nameof(ex));

			this.Source = source;
			this.Exception = ex;
		}

		/// <summary>
		/// Exception used in failure. Can be null.
		/// </summary>
		public DataSourceException Exception { get; private set; }

		/// <summary>
		/// Result of data processing.
		/// </summary>
		public object ResponseData { get; private set; }

		/// <summary>
		/// Data source completed process.
		/// </summary>
		public IDataSource Source { get; private set; }

		/// <summary>
		/// True if process faulted.
		/// </summary>
		public bool Failed { get { return this.Exception != null; } }
	}
}
