/*
 * RPC contract for dump creation: a full dump of the application process on request, a mini dump
 * for a given exception, thread and process, or a dump written if a given process crashes.
 */
using JsonRPC;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.miniDump")]
    public interface IGarmeVanServiceMiniDump
    {
        [RPC]
        Task CreateFullGarmeVanProcessDump();

        [RPC]
        void MiniDumpException(string dumpDirectory, string fileName, uint threadId, IntPtr exceptionPointers, uint processId, IntPtr processHandle);

        [RPC]
        void CreateMiniDumpWhenProcessCrashes(uint processId, string dumpFilePath);
    }
}
