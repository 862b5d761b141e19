/*
 * Runs inline script code or a script file over RPC and returns the result as a string through a
 * Task. Inline code defaults to PowerShell.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.ScriptRunner
{
    [RPC("garmeVan.scriptRunner")]
    public interface IScriptRunner
    {
        [RPCMethod]
        Task<string> Run(string code, ScriptType type = ScriptType.PowerShell);

        [RPCMethod]
        Task<string> RunFromFile(string scriptPath);
    }
}
