/*
 * Script languages accepted by IScriptRunner.Run. PowerShell is its default.
 */
namespace GarmeVan.Modules.Contracts.ScriptRunner
{
    public enum ScriptType
    {
        PowerShell,
        VisualBasic,
        JavaScript,
        Batch,
        Nashorn,
        Jint,
    }
}
