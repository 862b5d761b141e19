/*
 * Abstract base for each patch step: Apply changes the system and returns backup JSON, and Revoke
 * undoes the change from that JSON. Patcher sets owner and logger after deserialization.
 */
using Newtonsoft.Json.Linq;
using System;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Common.Security.Patcher
{
	public abstract class PatchElement
	{
		internal Patcher owner;

		public bool OnlyForX86OperatingSystem;

		public bool OnlyForX64OperatingSystem;

		public bool AllowRevoke = true;

		internal ILogger logger;

		public virtual bool CanApplyForCurrentOperatingSystem
		{
			get
			{
				if (OnlyForX86OperatingSystem && Environment.Is64BitOperatingSystem)
				{
					return false;
				}
				if (OnlyForX64OperatingSystem && !Environment.Is64BitOperatingSystem)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Patcher matches stored backups to elements by Id, so changing the type or any of these
		/// flags orphans an earlier backup.
		/// </summary>
		public virtual string Id => string.Format(StringTable.Get(-1790883455), GetType().Name, AllowRevoke, OnlyForX86OperatingSystem, OnlyForX64OperatingSystem);

		public PatchElement(Patcher owner = null)
		{
			this.owner = owner;
		}

		public abstract JObject Apply();

		public abstract void Revoke(JObject backupData);
	}
}
