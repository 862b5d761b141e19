/*
 * Pairs an element Id with the backup JSON its Apply returned.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Common.Security.Patcher
{
	public class PatchBackupData
	{
		public string Id;

		public JObject Data;

		public PatchBackupData(string id, JObject backupData)
		{
			Id = id;
			Data = backupData;
		}
	}
}
