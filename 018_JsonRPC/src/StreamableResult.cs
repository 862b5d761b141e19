/*
 * Serves an enumerator in chunks. Next pulls up to count items under SyncRoot and reduces
 * Remaining when a total is known. Disposing, whether directly, through Close or after all
 * connections are lost, runs the base lifetime teardown, disposes the enumerator and raises
 * ResourceFreed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JsonRPC
{
	public abstract class StreamableResult<TResult> : RPCLifeTimeAwareInstance, IStreamableResult<TResult>, IConnectionDependentResource
	{
		private readonly IEnumerator<TResult> _result;
		protected readonly object SyncRoot = new object();

		protected StreamableResult(IEnumerator<TResult> result, int? count)
		{
			_result = result;
			if (count != null)
				Count = Remaining = count;
		}

		protected StreamableResult(IEnumerable<TResult> result, int? count = null)
			: this(result.GetEnumerator(), count)
		{ }

		protected StreamableResult(TResult[] result)
			: this(result, result.Length)
		{ }

		public virtual void OnAllConnectionsLost()
		{
			Dispose();
		}

		public event ConnectionDependentResourceFreedEventHandler ResourceFreed;

		public virtual int? Count { get; }
		public virtual int? Remaining { get; protected set; }


		public TResult[] Next(int count)
		{
			lock (SyncRoot)
			{
				// Example: with Remaining 3, a request for 10 is cut to 3. When Remaining is null
				// the comparison is false, so only the end of the enumerator limits the request.
				if (Remaining < count)
					count = Remaining.Value;
				
				// A zero or negative count returns an empty array without touching the enumerator.
				if (count <= 0)
					return Array.Empty<TResult>();

				var values = new List<TResult>();
				for (var i = 0; i < count; i++)
				{
					if (!_result.MoveNext())
					{
						break;
					}

					values.Add(_result.Current);
				}

				if (Remaining != null)
					Remaining -= values.Count;
				return values.ToArray();
			}
		}

		public Task<TResult[]> NextAsync(int count)
		{
			return Task.Run(() => Next(count));
		}

		public void Close()
		{
			Dispose();
		}

		public override void Dispose()
		{
			base.Dispose();

			lock (SyncRoot)
				_result.Dispose();

			ResourceFreed?.Invoke(this);
		}
	}
}
