using System.Threading;

namespace JsonRPC
{
	/// <summary>
	/// An <see cref="CancellationToken"/> reference, used to represent a cancellation on the server side.
	/// </summary>
	public class RPCCancellationTokenSource : RPCLifeTimeAwareInstance, IRPCCancellationTokenSource
	{
		private CancellationTokenRegistration cancellationTokenRegistration;

		/// <summary>
		/// The internal <see cref="CancellationTokenSource"/> instance.
		/// </summary>
		protected CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Creates a new instance of <see cref="RPCCancellationTokenSource"/>.
		/// </summary>
		public RPCCancellationTokenSource()
		{
			Destroyed += OnDestroyed;
		}

		/// <summary>
		/// Creates a new instance of <see cref="RPCCancellationTokenSource"/>.
		/// </summary>
		public RPCCancellationTokenSource(CancellationToken cancellationToken)
			: this()
		{
			cancellationTokenRegistration = cancellationToken.Register(() => CancellationTokenSource.Cancel());
		}

		private void OnDestroyed(object instance)
		{
			lock (this)
			{
				cancellationTokenRegistration.Dispose();
				CancellationTokenSource?.Cancel();
				CancellationTokenSource?.Dispose();
				CancellationTokenSource = null;
			}
		}

		/// <summary>
		/// Returns a <see cref="CancellationToken"/> that can be used in conjunction with CancellationTokens.
		/// </summary>
		public CancellationToken Token => CancellationTokenSource?.Token ?? CancellationToken.None;

		/// <summary>
		/// Implicit operator to return a cancellation token if the object gets casted.
		/// </summary>
		public static implicit operator CancellationToken(RPCCancellationTokenSource source)
		{
			return source.Token;
		}
	}
}
