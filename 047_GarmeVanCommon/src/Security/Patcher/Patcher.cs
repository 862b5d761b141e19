/*
 * Loads a JSON list of patch steps plus saved backups from backupDirectory, then applies or
 * revokes the steps. Backups are held in patches, keyed by step Id, and written back to a file
 * after every ApplyPatch or RevokePatch, so a later instance over the same directory can still
 * revoke. Step failures are collected and thrown together as an AggregateException only after the
 * file is saved.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Code.GarmeVan.Core;
using GarmeVan.Common.Contracts.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarmeVan.Common.Security.Patcher
{
	public class Patcher
	{
		public const string GarmeVanBackupRegistrySubKey = "SOFTWARE\\DRALEVIO\\GarmeVan\\Backup";

		private readonly GarmeVan.Common.Contracts.Logger.ILogger logger;

		internal readonly string backupDirectory;

		internal readonly ImpersonatedUserAccess impersonatedUserAccess;

		private readonly List<PatchElement> patchElements = new List<PatchElement>();

		private List<PatchBackupData> patches = new List<PatchBackupData>();

		public Patcher(string backupDirectory, string patchFilePath, ImpersonatedUserAccess impersonatedUserAccess, GarmeVan.Common.Contracts.Logger.ILogger logger)
		{
			this.logger = logger;
			this.backupDirectory = backupDirectory;
			this.impersonatedUserAccess = impersonatedUserAccess;
			LoadPatchBackupData();
			LoadPatchElements(patchFilePath);
		}

		private void ParsePatchJson(JArray json)
		{
			patchElements.Clear();
			foreach (JToken item in json)
			{
				PatchElement patchElement = null;
				// Each entry names its type under a StringTable key; entries whose type matches
				// none of the branches below are skipped without error.
				string type = item[StringTable.Get(-1790883401)].Value<string>();
				if (type == StringTable.Get(-1790883422))
				{
					patchElement = item.ToObject<DeleteFilePatchElement>();
				}
				else if (type == StringTable.Get(-1790883409))
				{
					patchElement = item.ToObject<CreateDirectoryPatchElement>();
				}
				else if (type == StringTable.Get(-1790883387))
				{
					patchElement = item.ToObject<SetAccessRightsPatchElement>();
				}
				else if (type == StringTable.Get(-1790883333))
				{
					patchElement = item.ToObject<DeleteRegistryKeyPatchElement>();
				}
				else if (type == StringTable.Get(-1790883565))
				{
					patchElement = item.ToObject<SetRegistryKeyPatchElement>();
				}
				if (patchElement != null)
				{
					// Elements deserialize without owner or logger, so both are set here before
					// Apply or Revoke needs them to resolve hives, paths or to log.
					patchElement.logger = logger;
					patchElement.owner = this;
					patchElements.Add(patchElement);
				}
			}
		}

		private void LoadPatchElements(string patchFilePath)
		{
			// A missing patch file leaves patchElements empty, so ApplyPatch and RevokePatch then
			// only save the backup file.
			if (File.Exists(patchFilePath))
			{
				JArray json = JArray.Parse(File.ReadAllText(patchFilePath));
				ParsePatchJson(json);
			}
		}

		public void ApplyPatch()
		{
			List<Exception> errors = new List<Exception>();
			if (!Directory.Exists(backupDirectory))
			{
				Directory.CreateDirectory(backupDirectory);
			}
			foreach (PatchElement patchElement in patchElements)
			{
				if (!patchElement.CanApplyForCurrentOperatingSystem)
				{
					continue;
				}
				try
				{
					JObject jObject = patchElement.Apply();
					// An existing entry with the same Id is kept, so applying twice keeps the
					// backup of the state before the first apply rather than the already patched
					// state.
					if (patchElement.AllowRevoke && jObject != null && !patches.Any((PatchBackupData f) => f.Id == patchElement.Id))
					{
						patches.Add(new PatchBackupData(patchElement.Id, jObject));
					}
					continue;
				}
				catch (Exception ex)
				{
					errors.Add(ex);
					continue;
				}
			}
			SavePatchBackupData();
			if (errors.Count > 0)
			{
				throw new AggregateException(errors);
			}
		}

		public void RevokePatch()
		{
			List<Exception> errors = new List<Exception>();
			// Steps are undone in reverse order, so each step is revoked before the steps that
			// were applied ahead of it.
			foreach (PatchElement item in patchElements.AsEnumerable().Reverse())
			{
				PatchBackupData patchBackupData = patches.FirstOrDefault((PatchBackupData f) => f.Id == item.Id);
				if (patchBackupData == null)
				{
					continue;
				}
				try
				{
					item.Revoke(patchBackupData.Data);
					// An entry is removed only after a successful revoke; a failed step keeps its
					// backup so it can be tried again.
					patches.Remove(patchBackupData);
					continue;
				}
				catch (Exception ex)
				{
					errors.Add(ex);
					continue;
				}
			}
			SavePatchBackupData();
			if (errors.Count > 0)
			{
				throw new AggregateException(errors);
			}
		}

		private void SavePatchBackupData()
		{
			if (!Directory.Exists(backupDirectory))
			{
				Directory.CreateDirectory(backupDirectory);
			}
			File.WriteAllText(Path.Combine(backupDirectory, StringTable.Get(-1790883576)), JArray.FromObject(patches).ToString());
		}

		private void LoadPatchBackupData()
		{
			string path = Path.Combine(backupDirectory, StringTable.Get(-1790883576));
			if (!File.Exists(path))
			{
				return;
			}
			try
			{
				patches = JArray.Parse(File.ReadAllText(path)).ToObject<List<PatchBackupData>>();
			}
			catch
			{
				// An unparsable backup file is copied aside and replaced by an empty list; the
				// next save overwrites the original, so only the copy keeps its content.
				File.Copy(path, path + ".unreadable", true);
				patches = new List<PatchBackupData>();
			}
		}
	}
}
