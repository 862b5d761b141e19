using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.ScriptRunner;
using System;
using System.Text;
using System.Threading.Tasks;

namespace GarmeVan.Modules.ScriptRunner
{
    public class ScriptRunner : IScriptRunner, IDisposable
    {
        public Task<string> Run(string scriptText, ScriptType type)
        {
            switch(type)
            {
                case ScriptType.PowerShell:
                    return RunPowershell(scriptText);
                
                case ScriptType.Nashorn:
                case ScriptType.Jint:
                case ScriptType.JavaScript:
                    return Task.FromException<string>(new NotImplementedException("Currently asynchronous method"));
                
                default:
                    throw new ArgumentException($"Unable to run script. Invalid script type: {type}", nameof(type));
            }
        }

        public Task<string> RunFromFile(string scriptPath)
        {
            switch(GetScriptTypeFromFile(scriptPath))
            {
                case ScriptType.PowerShell:
                    return RunPowershell(System.IO.File.ReadAllText(scriptPath));
                
                case ScriptType.Nashorn:
                case ScriptType.Jint:
                case ScriptType.JavaScript:
                    return Task.FromException<string>(new NotImplementedException("Currently not asynchronous method"));
                
                default:
                    throw new ArgumentException($"Unable to run script. Invalid extension in file {scriptPath}", nameof(scriptPath));
            }
        }

        private async static Task<string> RunPowershell(string scriptText)
        {
            var state = System.Management.Automation.Runspaces.InitialSessionState.CreateDefault();
            
            state.LanguageMode = System.Management.Automation.PSLanguageMode.FullLanguage;
            state.ExecutionPolicy = Microsoft.PowerShell.ExecutionPolicy.Unrestricted;

            using(var ps = System.Management.Automation.PowerShell.Create(state))
            {
                ps.AddScript(scriptText);
                
                var psDataCollection = await System.Threading.Tasks.Task.Factory.FromAsync(ps.BeginInvoke(), ps.EndInvoke);

                var strBuilder = new StringBuilder();

                foreach (var output in psDataCollection)
                {
                    if(output != null)
                    {
                        var outputItemText = output.ToString();
                        strBuilder.AppendLine(outputItemText);
                    }
                }

                return strBuilder.ToString();
            }
        }

        private ScriptType GetScriptTypeFromFile(string path)
        {
            var extension = System.IO.Path.GetExtension(path).ToLowerInvariant();

            switch(extension)
            {
                case ".js":
                    return ScriptType.JavaScript;

                case ".jint":
                    return ScriptType.Jint;

                case ".nashorn":
                    return ScriptType.Nashorn;

                case ".ps1":
                    return ScriptType.PowerShell;

                default:
                    throw new ArgumentException($"Invalid file type {extension}", nameof(path));
            }
        }

        public void Dispose()
        {
        }
    }
}
