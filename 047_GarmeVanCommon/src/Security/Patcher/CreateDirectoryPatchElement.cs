/*
 * Creates a directory during patching and can delete it again when revoked.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Common.Security.Patcher
{
	public class CreateDirectoryPatchElement : FilePatchElement
	{
		public override JObject Apply()
		{
			base.Apply();
			logger.Verbose("Creating directory " + transformedFilePath, null, LogType.GarmeVanGeneric, null);

			var existed = Directory.Exists(transformedFilePath);
			var backupData = Create();

			// Backup data is returned only when revoking is allowed and the directory did not
			// exist before, so it never stands for a directory that existed before Apply.
			return AllowRevoke && !existed ? backupData : null;
		}

		public override void Revoke(JObject backupData)
		{
			base.Revoke(backupData);
			logger.Verbose("Reverting: Deleting directory " + transformedFilePath, null, LogType.GarmeVanGeneric, null);
			Directory.Delete(transformedFilePath, true);
		}

		/// <summary>
		/// CreateDirectory does nothing when the directory already exists. The result is an empty
		/// JSON object with no fields.
		/// </summary>
		private JObject Create()
		{
			var result = new CreateDirectoryResult();

			var di = Directory.CreateDirectory(transformedFilePath);
			return JObject.FromObject(result);
		}

		private sealed class CreateDirectoryResult
		{
		}
	}
}
