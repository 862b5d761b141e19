/*
 * Describes an application's file extensions, protocols, ProgID, commands and icon. Its
 * associations can be registered or removed either as OEM associations over RPC or under a
 * registry hive the caller supplies.
 */
using JsonRPC;
using Microsoft.Win32;
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.applicationEntry")]
    public interface IGarmeVanServiceApplicationEntry
    {
        IEnumerable<string> Extensions { get; }

        IEnumerable<string> Protocols { get; }

        string Name { get; }

        string ExecutableName { get; }

        string Progid { get; }

        string OpenCommand { get; }

        string BrowseCommand { get; }

        string Icon { get; }

        [RPC]
        void RegisterOEMAssociations();

        [RPC]
        void UnregisterOEMAssociations();

        // both RegisterAssociations are explicitly ignored from being exported as RPC calls!
        void RegisterAssociations(RegistryKey baseHive);
        void UnregisterAssociations(RegistryKey baseHive);
    }
}
