/*
 * Security policy that authenticates every context as a new NeutralSecurityContext, completing at
 * once and ignoring both the context and the cancellation token.
 */
namespace Dralevio.Framework.Net.Hubs
{
    using System.Threading;
    using System.Threading.Tasks;
    using Security;

    public class AllowingAllSecurityPolicy<T> : ISecurityPolicy<T>
    {
        public AllowingAllSecurityPolicy()
        {
        }

        public Task<ISecurityContext> AuthenticateAsync(T context, CancellationToken cancelationToken)
        {
            return Task.FromResult((ISecurityContext)new NeutralSecurityContext());
        }
    }
}
