using System;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote
{
    public partial class HttpServiceClientBase
    {
        protected static T Execute<T>(Func<Task<T>> func)
            where T : class
        {
            return RunWithTimeout(() => ExecuteFunctionAsync(func));
        }
    }
}
