using Dralevio.Framework.Diagnostic;
using System;
using Microsoft;

namespace Dralevio.Framework.Net.DataSources
{
	/// <summary>
	/// Base class for data medium implementation.
	/// </summary>
	public abstract class DataSourceBase<TData, TResult> : IDataSource<TData, TResult>
	{
		/// <summary>
		/// Direct <see cref="ILogger"/> instance.
		/// </summary>
		protected readonly ILogger Log;

		/// <summary>
		/// Inits the object.
		/// </summary>
		protected DataSourceBase(ILogger logger, string name)
		{
			Requires.NotNull(logger, nameof(logger));
			Requires.NotNullOrEmpty(name, nameof(name));

			this.Log = logger;
			this.Name = name;

			this.Log.Info("Data source '{0}' created", name);
		}

		/// <summary>
		/// Updates <see cref="HasData"/> cached value and raised <see cref="IDataSource.Changed"/> event.
		/// </summary>
		/// <param name="hasData">Actual HasData value.</param>
		protected virtual void UpdateHasData(bool hasData)
		{
			var raise = hasData && !cachedHasData;
			this.cachedHasData = hasData;

			if (raise)
				this.FireChanged();
		}

		/// <summary>Cached HasData value to minimize HasData calls cost and to detect change.</summary>
		protected bool cachedHasData;

		/// <summary>
		/// Raised when media object state is changed.
		/// This can happened after function request to take effect, outside of call-back to not violate inventory lock rules.
		/// To avoid unnecessary (extra) function evaluation, the event should be raised only if process state (busy or not busy) is changed.
		/// </summary>
		public event Action<IDataSource> Changed;

		/// <summary>
		/// Raises <see cref="Changed"/> event for derived classes.
		/// </summary>
		protected void FireChanged()
		{
			this.Changed?.Invoke(this);
		}

		/// <summary>
		/// Time when this data source will have information available for observers.
		/// Cannot be used as an observer filter (no expected observer behavior).
		/// cannot be sent (no object type for values)
		/// </summary>
		public virtual TimeSpan NextDataTime
		{
			get
			{
				return this.HasData ? TimeSpan.Zero : TimeSpan.FromMinutes(1);
			}
		}

		/// <summary>
		/// Returns true if the media has some data to report. May be for some long time has to wait until something happens.
		/// Can be overridden by inherited (observer) object. In this case overridden method should raise <see cref="Changed"/> event when this property is changed (when source has data).
		/// NOTE: Always ensure that if HasData return true, any call to TryGetData should return corresponding data (the object has compliant behavior).
		/// Cannot be used as an observer filter (no expected observer behavior).
		/// cannot be sent (no object type for values)
		/// </summary>
		public abstract bool HasData { get; }

		/// <summary>
		/// Gets the name of the data source (like physical port) to the medium is connected.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Target address, like IP address or medium port name.
		/// </summary>
		public abstract string Target { get; }

		/// <summary>
		/// Source address, specific for protocol, like data prefix for socket covering many data messages.
		/// </summary>
		public abstract string Address { get; }

		/// <summary>
		/// It is called when function evaluation process is finished.
		/// Notice that the process can fail as a result of changed data state or inventory.
		/// </summary>
		public abstract void DataProcessed(TResult resultData);

		/// <summary>
		/// Used to notify data source that <paramref name="ex"/> error is occured on remote side during the function ivoke.
		/// </summary>
		public abstract void DataProcessingFailed(TargetException ex);

		/// <summary>
		/// Used to notify data source that some internal error is occured during the data posting.
		/// </summary>
		public abstract void DataSendingFailed(SendingFailedException ex);

		/// <summary>
		/// By design, pure virtual to force object documentation.
		/// Medium method to return next data for processing.
		/// NOTE: If returned value is true and function evaluation is started, the <see cref="DataProcessed(TResult)"/> method is evaluated at the end of the evaluation.
		/// </summary>
		public abstract bool TryGetData(out TData data);

		/// <summary>
		/// returns the type of data that will be sent to DataProcessed method.
		/// this type will be sent to the client.
		/// </summary>
		/// <returns>the type of the result data for the client</returns>
		public abstract Type GetResultType();

		/// <summary>
		/// Closes the data source. Does nothing by default.
		/// </summary>
		public virtual void Close()
		{
		}

		/// <summary>
		/// Multipurpose diagnostic and debugging information.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, Next: {1}, HasData: {2}", this.Name, this.NextDataTime, this.HasData);
		}

		/// <summary>
		/// Closes the data source.
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}
	}
}
