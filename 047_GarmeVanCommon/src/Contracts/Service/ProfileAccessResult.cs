using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
	public class ProfileAccessResult
	{
		/// <summary>
		/// Profile is valid for users with this SID
		/// </summary>
		public bool Valid;

		/// <summary>
		/// Profile has been found at the given position
		/// </summary>
		public bool ProfileFound;

		/// <summary>
		/// Problem can be repaired
		/// </summary>
		public bool CanRepair;

		/// <summary>
		/// There are changes in Changes
		/// </summary>
		public bool Changed;

		/// <summary>
		/// Backup the profile registration in case we changed something.
		/// </summary>
		public bool BackupProfileRegistration;

		/// <summary>
		/// SID
		/// </summary>
		public string? UserSid;

		/// <summary>
		/// Path to user profile folder
		/// </summary>
		public string? ProfilePath;

		/// <summary>
		/// All issues in IssueCodes
		/// </summary>
		public List<string> Issues = new List<string>();

		/// <summary>
		/// All changes in ChangeCodes
		/// </summary>
		public List<string> Changes = new List<string>();
	}
}
