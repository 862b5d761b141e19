using JsonRPC;

using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts
{
	/// <summary>
	/// This interface is used when initialization of an object is later (delayed).
	/// With this, a consumer of this interface can check if it is already initialized
	/// and if none is, the consumer can initialize the object.
	/// </summary>
	[RPC]
	public interface IDelayedInitializable
	{
		/// <summary>
		/// Initialize the object asynchronously.
		/// </summary>
		[RPC]
		Task Initialize();

		/// <summary>
		/// Initialize the object synchronously — blocking.
		/// </summary>
		[RPC(eligibleForSynchronousCall: true)]
		void InitializeSync();

		/// <summary>
		/// Returns <see langword="true"/> if this objet was initialized.
		/// </summary>
		[RPC]
		bool IsInitialized { get; }
	}

	/// <summary>
	/// This interface is used when initialization of an object is later (delayed).
	/// With this, a consumer of this interface can check if it is already initialized
	/// and if none is, the consumer can initialize the object (with data attached).
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[RPC]
	public interface IDelayedInitializable<T>
	{
		/// <summary>
		/// Initialize the object asynchronously.
		/// </summary>
		[RPC]
		Task Initialize(T initializationData);

		/// <summary>
		/// Initialize the object synchronously — blocking.
		/// </summary>
		[RPC(eligibleForSynchronousCall: true)]
		void InitializeSync(T initializationData);

		/// <summary>
		/// Returns <see langword="true"/> if this objet was initialized.
		/// </summary>
		[RPC]
		bool IsInitialized { get; }
	}
}
