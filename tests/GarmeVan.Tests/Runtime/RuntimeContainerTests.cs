using System.Reflection;
using DryIoc;
using GarmeVan.Runtime;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    public class RuntimeContainerTests
    {
        /// <summary>Through the container the runtime builds: the lockdown it serves keeps its reasons.</summary>
        [Fact]
        public void PreparedContainerServesTheLockdown()
        {
            // Module.Dispose revokes the patcher through the service and exits the process when that fails: not called here.
            var module = new Module();
            module.PrepareServices();
            var container = (Container)typeof(Module).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
            var lockdown = container.Resolve<ILockdown>();
            Assert.Same(lockdown, container.Resolve<ILockdown>());
            int ended = 0;
            lockdown.Ended += () => ended++;
            int id = lockdown.AddLockdownReason("maintenance");
            Assert.True(lockdown.IsLockedDown);
            lockdown.RemoveLockdownReason(id);
            Assert.False(lockdown.IsLockedDown);
            Assert.Equal(1, ended);
        }
    }
}
