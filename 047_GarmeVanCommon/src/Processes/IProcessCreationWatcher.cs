/*
 * Watcher contract that raises NewProcessDetected with a raw WMI object, and offers ToProcess to
 * turn that object into a System.Diagnostics.Process.
 */
using System.Diagnostics;
using System.Management;

namespace GarmeVan.Common.Processes
{
	public delegate void OnNewProcessDetectedEventHandler(ManagementBaseObject win32Process);

	public interface IProcessCreationWatcher
	{
		event OnNewProcessDetectedEventHandler NewProcessDetected;
		Process ToProcess(ManagementBaseObject win32Process);
	}
}
