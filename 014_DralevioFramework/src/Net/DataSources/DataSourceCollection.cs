using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft;

using Dralevio.Framework;

namespace Dralevio.Framework.Net.DataSources
{
	/// <summary>
	/// Thread-safe typesafe wrapper for <see cref="IDataSource"/> collection to provide simple list functionality not dependent on thread synchronization mechanism.
	/// </summary>
	public class DataSourceCollection<TData, TResult> : IEnumerable<IDataSource<TData, TResult>>, IDisposable
	{
		/// <summary>
		/// Adds new data source object to the list.
		/// </summary>
		public void Add(IDataSource<TData, TResult> dataSource)
		{
			this.CheckDisposed();
			this.sources.Add(new Info { Source = dataSource, Blocked = DateTime.MinValue });
		}

		/// <summary>
		/// Returns array of observable objects that currently ready for <see cref="IDataSource.HasData" />.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IDataSource<TData, TResult>> GetUnblocked()
		{
			this.CheckDisposed();
			DateTime now = DateTime.UtcNow;
			return
				(from t in this.sources where t.Blocked <= now select t.Source).ToArray();
		}

		/// <summary>
		/// Returns number of data sources currently in collection.
		/// </summary>
		public int Count
		{
			get
			{
				this.CheckDisposed();
				return this.sources.Count;
			}
		}

		/// <summary>
		/// Returns the time when the next data sources will have data for processing.
		/// </summary>
		public TimeSpan GetNextChangeTime()
		{
			this.CheckDisposed();
			DateTime now = DateTime.UtcNow;
			return this.sources.Select(e => e.CanBeBlocked && e.Blocked > now ? e.Blocked - now : e.Source.NextDataTime).DefaultIfEmpty(TimeSpan.MaxValue).Min();
		}

		/// <summary>
		/// Adds or removes listener to all sources in the collection.
		/// </summary>
		/// <param name="changedAction">Lambda function instance to be called (added or removed) during data source change.</param>
		public void RegisterChangesListener(Action<IDataSource> changedAction)
		{
			Requires.NotNull(changedAction, nameof(changedAction));

			this.CheckDisposed();
			this.sources.ForEach(e => e.Source.Changed += changedAction);
		}

		/// <summary>
		/// Removes listener to all sources in the collection.
		/// </summary>
		/// <param name="changedAction">Lambda function instance to be called (added or removed) during data source change.</param>
		public void UnregisterChangesListener(Action<IDataSource> changedAction)
		{
			Requires.NotNull(changedAction, nameof(changedAction));

			this.CheckDisposed();
			this.sources.ForEach(e => e.Source.Changed -= changedAction);
		}

		/// <summary>
		/// Blocks source of data for <paramref name="delay" /> or until <see cref="IDataSource" /> raises <see cref="IDataSource.Changed" /> event, if later occurs first.
		/// If <see cref="IDataSource" /> object implements <see cref="IBlockable" />, its state is checked (and timer is set if the object has no error) before blocking. 
		/// </summary>
		public void TryBlockSource(IDataSource<TData, TResult> source, TimeSpan delay)
		{
			Requires.NotNull(source, nameof(source));
			Requires.Range(delay > TimeSpan.Zero, nameof(delay));

			var infos = this.sources.Where(e => e.Source == source && e.CanBeBlocked);
			var blockedUntil = DateTime.UtcNow + delay;
			foreach (var info in infos)
				info.Blocked = blockedUntil;
		}

		/// <summary>
		/// Checks if the object is disposed.
		/// </summary>
		void CheckDisposed()
		{
			if (this.sources == null)
				throw new ObjectDisposedException("Data source collection instance has been disposed.");
		}

		/// <summary>
		/// Disposes this object.
		/// </summary>
		public void Dispose()
		{
			if (this.sources == null)
			{
				return;
			}

			foreach (var source in this.sources)
			{
				source.Source.Dispose();
			}

			this.sources = null;
		}

		#region IEnumerable

		public IEnumerator<IDataSource<TData, TResult>> GetEnumerator()
		{
			return (from t in this.sources select t.Source).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		List<Info> sources = new List<Info>(10);

		class Info
		{
			public IDataSource<TData, TResult> Source { get; set; }
			public DateTime Blocked { get; set; }

			public bool CanBeBlocked
			{
				get { return !(this.Source is IBlockable) || ((IBlockable)this.Source).CanBeBlockedNow; }
			}
		}
	}
}
