using System.Collections.Generic;
using DryIoc;
using GarmeVan.SiteRemote;

namespace GarmeVan.Modules.SiteRemote.Jobs
{
    /// <summary>
    /// A "KIOSK_*" remote job other than SCRIPT. No runner for such methods is in this program: the job answers
    /// InvalidParameter with the method's name and completes, so the server gets a result and the handler moves on.
    /// </summary>
    public class CustomJob : SiteRemoteJobBase
    {
        public CustomJob(string method, Container container) : base(method, container)
        {
        }

        public override void Execute(Dictionary<string, string> arguments)
        {
            SetResult(JobErrors.InvalidParameter, E_FAIL, "Unsupported job method: " + Name);
            FireJobCompleted();
        }
    }
}
