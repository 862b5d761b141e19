using System;
using System.IO;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Common.Security.Patcher
{
	public class DeleteFilePatchElement : FilePatchElement
	{
		public override JObject Apply()
		{
			base.Apply();
			var isFile = (File.GetAttributes(transformedFilePath) & FileAttributes.Directory) != FileAttributes.Directory;

			if (AllowRevoke)
			{
				return Move();
			}
			if (isFile)
			{
				logger.Verbose("Deleting file " + transformedFilePath, null, LogType.GarmeVanGeneric, null);
				File.Delete(transformedFilePath);
			}
			else
			{
				logger.Verbose("Deleting file " + transformedFilePath, null, LogType.GarmeVanGeneric, null);
				Directory.Delete(transformedFilePath, true);
			}
			return null;
		}

		public override void Revoke(JObject backupData)
		{
			base.Revoke(backupData);
			var result = backupData.ToObject<DeleteFileResult>();
			var tempPath = Path.Combine(owner.backupDirectory, result.BackupName);

			logger.Verbose("Reverting: Restoring from temporary directory" + tempPath + " to " + transformedFilePath, null, LogType.GarmeVanGeneric, null);
			Directory.Move(tempPath, transformedFilePath);

			// restore permissions too
			// For some reason, when we delete a folder hierarchy (System32) using Directory.Delete we have full control on all sub folders
			// But even if we log back on our regular user we have not!!
			// So we store the security descriptors of the folders and sub folders deleted while we are still at Imperonator level
			// and reapply them after we restored this folder
			FileInfo info = new FileInfo(transformedFilePath);
			var security = info.GetAccessControl();
			security.SetSecurityDescriptorSddlForm(result.SddlAclForm);
			info.SetAccessControl(security);
		}

		private JObject Move()
		{
			var backupData = new DeleteFileResult { BackupName = Guid.NewGuid().ToString() };
			var tempPath = Path.Combine(owner.backupDirectory, backupData.BackupName);

			// see DeleteFilePatchElement.Revoke
			var info = new FileInfo(transformedFilePath);
			backupData.SddlAclForm = info.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access).GetSecurityDescriptorSddlForm(System.Security.AccessControl.AccessControlSections.Access);

			logger.Verbose("Moving " + transformedFilePath + " to " + tempPath, null, LogType.GarmeVanGeneric, null);
			Directory.Move(transformedFilePath, tempPath);
			return JObject.FromObject(backupData);
		}

		private sealed class DeleteFileResult
		{
			public string BackupName;
			public string SddlAclForm;
		}
	}
}
