using JsonRPC;

namespace GarmeVan.Modules.Contracts.Battery
{
	/// <summary>
	/// Represents the current Battery State
	/// </summary>
	[RPC("garmeVan.battery")]
	public interface IBattery
	{        
		/// <summary>
		/// Returns the current remaining charge of the battery in percent
		/// </summary>
		[RPC]
		float RemainingChargePercentage { get; }

        /// <summary>
        /// Returns <see langword="true"/> if the Battery is installed
        /// </summary>
        [RPC]
		bool HasBattery { get; }

        /// <summary>
        /// Returns <see langword="true"/> if the Battery is currently loading
        /// </summary>
        [RPC]
		bool IsLoading { get; }

    }
}
