/*
 * Describes one process with its id, its parent's id, its name and its executable path. All four
 * are set once in the constructor and are read only through getters.
 */
using System;

namespace GarmeVan.Common.Contracts
{
	public class ProcessInfo
	{
		private readonly uint mProcessId;
		private readonly String mName;
		private readonly uint mParentProcessId;
		private readonly String mExecutablePath;

		/// <summary>
		/// In the argument list the name comes after the parent id.
		/// </summary>
		public ProcessInfo(uint processId, uint parentProcessId, String name, String executablePath)
		{
			mProcessId = processId;
			mParentProcessId = parentProcessId;
			mExecutablePath = executablePath;
			mName = name;
		}

		public uint ProcessId => mProcessId;

		public String Name => mName;

		public uint ParentProcessId => mParentProcessId;

		public String ExecutablePath => mExecutablePath;
	}
}
