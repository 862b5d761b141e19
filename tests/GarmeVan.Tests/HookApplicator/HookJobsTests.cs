using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using GarmeVan.HookApplicator;
using Xunit;

namespace GarmeVan.Tests.HookApplicator
{
    public class HookJobsTests
    {
        // A one-byte hook configuration in the shape of 006's HookConfiguration: Lock() hands out a lock whose
        // release reports the change.
        private sealed class OneFlagConfiguration : IHookConfiguration
        {
            public bool HideCursor;

            public int NativeStructureSize => 1;

            public event ConfigurationChangedEventHandler ConfigurationChanged;

            public IDisposable Lock() => new Released(() => ConfigurationChanged?.Invoke(this));

            public void Write(BinaryWriter writer) => writer.Write(HideCursor);

            public void Dispose() { }

            private sealed class Released : IDisposable
            {
                private readonly Action onRelease;
                public Released(Action onRelease) => this.onRelease = onRelease;
                public void Dispose() => onRelease();
            }
        }

        [Fact]
        public void EditedConfigurationReachesTheSharedStoreAndHookIsNotOperationalWithoutHelper()
        {
            var name = "GarmeVanHook." + Guid.NewGuid().ToString("N");
            var hook = new Hook<OneFlagConfiguration>("/nonexistent/hook.dll", new OneFlagConfiguration(), name);
            try
            {
            using (var store = MemoryMappedFile.OpenExisting(name))
            using (var view = store.CreateViewAccessor())
            {
                Assert.False(hook.IsOperational);
                Assert.Equal(0, view.ReadByte(0));

                using (hook.BeginEditConfiguration(out var configuration))
                {
                    configuration.HideCursor = true;
                }

                Assert.Equal(1, view.ReadByte(0));
            }
            }
            finally
            {
                hook.Dispose();
            }
        }
    }
}
