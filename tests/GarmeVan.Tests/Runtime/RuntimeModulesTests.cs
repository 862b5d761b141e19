using System;
using System.Drawing;
using System.IO;
using DryIoc;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.FileSystem;
using GarmeVan.Modules.Contracts.PathResolver;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.Runtime
{
    public class RuntimeModulesTests
    {
        /// <summary>Over the runtime's pipe: an image file's application icon is its PNG thumbnail (ApplicationIcon hands executables to FileIcon).</summary>
        [Fact]
        public void ApplicationIconOfAnImageIsItsPngThumbnail()
        {
            var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(40, 20))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            using var host = new RuntimeHost();
            host.Container.Resolve<MessageServer>().Start();
            using var client = NetPipeClient.MessageClient(MessageServerNames.Runtime, "RuntimeModulesTests");
            Assert.True(client.Start(5000, true));

            var uri = client.GetProxy<IApplicationIcon>().GetDataUriFromUwpPackageOrFile(image, new ApplicationIconExtractionSettings { UseThumbnailWhenAvailable = true, PreferedSize = 32 });

            // The data URI's prefix is a hidden string: the PNG is read from its signature on.
            using var thumbnail = Image.FromStream(new MemoryStream(Convert.FromBase64String(uri.Substring(uri.IndexOf("iVBORw0KGgo")))));
            Assert.Equal((32, 16), (thumbnail.Width, thumbnail.Height));
        }

        /// <summary>
        /// The path resolver (garmeVan.pathResolver) is published on the runtime's pipe, as the other modules are: a call
        /// reaches its lazy load. Building it stops at the host's edge (its constructor hooks WPF's SvgImage; Mono has no PresentationFramework).
        /// </summary>
        [Fact]
        public void PathResolverIsPublishedOnTheRuntimePipe()
        {
            using var host = new RuntimeHost();
            host.Container.RegisterInstance(new GarmeVanConfig());
            host.Container.Resolve<MessageServer>().Start();
            using var client = NetPipeClient.MessageClient(MessageServerNames.Runtime, "RuntimeModulesTests");
            Assert.True(client.Start(5000, true));

            var error = Assert.ThrowsAny<Exception>(() => client.GetProxy<IPathResolver>().Resolve(@"C:\Kiosk\start.html"));
            Assert.Contains("Unable to lazy load 'garmeVan.pathResolver'", error.ToString());
        }
    }
}
