using JsonRPC;

using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts
{
	/// <summary>
	/// A module that could be loaded by GarmeVan.
	/// </summary>
	[RPC]
	public interface IGarmeVanModule
	{
		/// <summary>
		/// Awaits the non-blocking asynchronous initialization.
		/// </summary>
		[RPC]
		Task InitializeAsync();

		/// <summary>
		/// Does the blocking synchronous initialization.
		/// </summary>
		[RPC]
		void Initialize();

		/// <summary>
		/// Returns <see langword="true"/>, when the module was already initialized by
		/// <see cref="InitializeAsync"/> or <see cref="Initialize"/>.
		/// </summary>
		[RPC]
		bool IsInitialized { get; }
	}
}
