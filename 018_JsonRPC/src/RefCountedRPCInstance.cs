using System;
using System.Threading;

namespace JsonRPC
{
	/// <summary>
	/// An exported RPC reference counted instance, upon every released reference
	/// the counter is decremented and upon zero the instance will be freed
	/// </summary>
	public abstract class RefCountedRPCInstance :
		RPCLifeTimeAwareInstance,
		IRPCRefCountedInstance
	{
		private int refCount;

		/// <summary>
		/// Constructor for Instance
		/// </summary>
		protected RefCountedRPCInstance()
		{
			var hasCurrentClientConnection = ClientConnection.Current != null;

			if (this is IRPCLifeTimeBoundToOwningClientConnection && hasCurrentClientConnection)
				return;

			refCount = 1;
		}

		/// <summary>
		/// Increments the as-think-has-active used instance
		/// </summary>
		public virtual int AddRef()
		{
			if (IsDestroyed)
				return 0;
			return Interlocked.Increment(ref refCount);
		}

		/// <summary>
		/// Decrements the as-a-reference-counted-instance handled object
		/// </summary>
		public virtual int ReleaseRef()
		{
			if (IsDestroyed)
				return 0;

			var releaseCount = Interlocked.Decrement(ref refCount);
			if (releaseCount == 0)
			{
				Dispose();
			}
			return releaseCount;
		}

		/// <inheritdoc />
		public virtual IDisposable UseReference()
		{
			return new RefCountedRPCInstanceReference(this);
		}

		private class RefCountedRPCInstanceReference : IDisposable
		{
			private readonly RefCountedRPCInstance instance;

			public RefCountedRPCInstanceReference(RefCountedRPCInstance instance)
			{
				this.instance = instance;
				instance.AddRef();
			}

			public void Dispose()
			{
				instance.ReleaseRef();
			}
		}
	}
}
