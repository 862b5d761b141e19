/*
 * Base for patch elements that act on a file path. Before each Apply or Revoke it resolves
 * FilePath into transformedFilePath. It first rewrites path tokens for the chosen bitness and then
 * expands macros for the owner's impersonated user. Subclasses read transformedFilePath, which is
 * only set once Apply or Revoke here has run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Code.GarmeVan.Core;
using System;

namespace GarmeVan.Common.Security.Patcher
{
	public abstract class FilePatchElement : PatchElement
	{
		public string FilePath;

		public bool UseX86Path;

		public bool UseX64Path;

		[JsonIgnore]
		protected string transformedFilePath;

		protected void TransformMacros()
		{
			// When UseX86Path and UseX64Path are equal (both set or neither), the operating
			// system's bitness decides; otherwise UseX64Path alone decides.
			transformedFilePath = TransformRegistryPathToUseX86X64(FilePath, (UseX86Path == UseX64Path) ? Environment.Is64BitOperatingSystem : UseX64Path);
			transformedFilePath = MacroResolver.Expand(transformedFilePath, owner.impersonatedUserAccess);
		}

		public override JObject Apply()
		{
			TransformMacros();
			return null;
		}

		public override void Revoke(JObject backupData)
		{
			TransformMacros();
		}

		private string TransformRegistryPathToUseX86X64(string srcPath, bool use64Bit)
		{
			if (use64Bit)
			{
				return srcPath.Replace(StringTable.Get(-1790885478), StringTable.Get(-1790885489)).Replace(StringTable.Get(-1790885458), StringTable.Get(-1790885431)).Replace(StringTable.Get(-1790885394), StringTable.Get(-1790885489)).Replace(StringTable.Get(-1790885622), StringTable.Get(-1790885431));
			}
			return srcPath.Replace(StringTable.Get(-1790885588), StringTable.Get(-1790885566)).Replace(StringTable.Get(-1790885478), StringTable.Get(-1790885509)).Replace(StringTable.Get(-1790885458), StringTable.Get(-1790882150)).Replace(StringTable.Get(-1790885394), StringTable.Get(-1790885509)).Replace(StringTable.Get(-1790885622), StringTable.Get(-1790882150));
		}

		/// <summary>
		/// The raw FilePath is appended, not transformedFilePath, so the Id does not depend on
		/// macro expansion or bitness.
		/// </summary>
		public override string Id => base.Id + StringTable.Get(-1790883431) + FilePath;
	}
}
