using System.IO;
using System.Linq;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Downloads;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using Xunit;

namespace GarmeVan.Tests.Modules.Downloads
{
    public class DownloadsTests : System.IDisposable
    {
        private readonly ModulesHost host = new ModulesHost();
        private readonly HostFake<IDialogs> dialogs;

        // Built as the runtime's container builds it; dialogs and browser helper are WPF and browser hosts (fakes).
        public DownloadsTests()
        {
            dialogs = HostFake<IDialogs>.New(out var dialogsProxy);
            host.Container.RegisterInstance(dialogsProxy);
            HostFake<IBrowserHelper>.New(out var browserHelper);
            host.Container.RegisterInstance(browserHelper);
        }

        public void Dispose() => host.Dispose();

        private GarmeVan.Modules.Downloads.Downloads CreateDownloads(DownloadsConfig config)
        {
            var downloads = (GarmeVan.Modules.Downloads.Downloads)host.Module<IDownloads, GarmeVan.Modules.Downloads.Downloads>();
            downloads.InitializeSync(config);
            return downloads;
        }

        private static DownloadsConfig Config(bool enabled = true) => new DownloadsConfig
        {
            Enabled = enabled,
            DownloadFolder = Path.Combine(Path.GetTempPath(), "garmevan-downloads-test"),
            UseMaxSizeInBytes = true,
            MaxSizeInBytes = 1000,
        };

        [Fact]
        public void AllowedDownload_IsCreatedInTheDownloadFolder()
        {
            var downloads = CreateDownloads(Config());

            Assert.True(downloads.CheckCanDownload("https://files.example/a.txt", 10));
            var download = downloads.CreateDownload("https://files.example/a.txt", "a.txt", 10);

            Assert.Contains(download, downloads.All);
            Assert.Equal(Path.GetFullPath(Config().DownloadFolder), downloads.DownloadDirectory);
        }

        [Fact]
        public void TooBigOrFilteredDownload_IsRefusedWithDialog()
        {
            var downloads = CreateDownloads(Config());
            downloads.AddUrlFilter(new GarmeVan.Modules.Contracts.Downloads.RestrictedDownloadUrlFilter { Block = true, Filter = new UrlFilter { Url = "https://blocked.example/*" } });

            Assert.False(downloads.CheckCanDownload("https://files.example/big.bin", 1001));
            Assert.False(downloads.CheckCanDownload("https://blocked.example/a.txt", 10));
            Assert.Equal(2, dialogs.Calls.Count(c => c.Name == nameof(IDialogs.ShowForbidden)));
        }

        [Fact]
        public void DisabledDownloads_RefuseEverything()
        {
            var downloads = CreateDownloads(Config(enabled: false));

            Assert.False(downloads.CheckCanDownload("https://files.example/a.txt", 10));
        }

        [Fact] // the browser reports the bytes received of a download above 2 GB
        public void ProgressAbove2GB_IsKeptInFull()
        {
            var downloads = CreateDownloads(Config());
            var download = downloads.CreateDownload("https://files.example/big.iso", "big.iso", 3_000_000_000L);

            download.ReportProgress(2_500_000_000L);

            Assert.Equal(2_500_000_000L, download.DownloadedBytes);
        }
    }
}
