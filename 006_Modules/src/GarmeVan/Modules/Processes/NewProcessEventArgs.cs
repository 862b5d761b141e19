/*
 * Defines the callback that receives a System.Diagnostics.Process instance for a new process.
 */
using System.Diagnostics;

namespace GarmeVan.Modules.Processes
{
    public delegate void NewProcessEventHandler(Process process);
}
