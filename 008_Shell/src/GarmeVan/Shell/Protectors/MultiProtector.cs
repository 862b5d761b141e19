/*
 * Groups several protectors behind one protector. Start awaits each child in insertion order, one
 * after another. Stop walks the same order, not reverse. Dispose stops the group and then disposes
 * every child.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;


namespace GarmeVan.Shell.Protectors
{
    public sealed class MultiProtector : Protector
    {
        private readonly List<Protector> protectors = new List<Protector>();

        [NotNull]
        public IEnumerable<Protector> Protectors => protectors;

        public void Add([NotNull] Protector protector)
        {
            protectors.Add(protector);
        }

        public void Remove([NotNull] Protector protector)
        {
            protectors.Remove(protector);
        }

        protected override async Task OnStart()
        {
            // Children start one at a time. If one throws, the loop ends and the later children
            // are never started. Adding or removing a child during this loop makes the foreach
            // throw.
            foreach (var protector in protectors)
            {
                await protector.StartAsync().ConfigureAwait(false);
            }
        }

        protected override async Task OnStop()
        {
            foreach (var protector in protectors)
            {
                await protector.StopAsync().ConfigureAwait(false);
            }
        }

        public override void Dispose()
        {
            // Base Dispose stops this group, which stops every child; each child's own Dispose
            // then runs its stop again.
            base.Dispose();
            foreach (var protector in protectors)
            {
                protector.Dispose();
            }
        }
    }
}
