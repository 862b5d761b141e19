/*
 * Mutable result of a credentials check: a validity flag and an optional reason, which may stay
 * null.
 */
namespace GarmeVan.Common.Contracts.Service
{
	public class CredentialsVerificationResult
	{
		private bool mValid;

		private string? mInvalidReason;

		public bool Valid
		{
			get
			{
				return mValid;
			}
			set
			{
				mValid = value;
			}
		}

		public string? InvalidReason
		{
			get
			{
				return mInvalidReason;
			}
			set
			{
				mInvalidReason = value;
			}
		}
	}
}
