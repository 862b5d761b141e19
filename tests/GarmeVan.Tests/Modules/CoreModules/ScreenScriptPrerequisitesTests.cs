using System;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Prerequisites;
using GarmeVan.Modules.Contracts.Screenshots;
using GarmeVan.Modules.Contracts.ScriptRunner;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.Modules.CoreModules
{
    public class ScreenScriptPrerequisitesTests
    {
        [Fact] // the whole screen, and a rectangle of it, as images (Xvfb)
        public async Task ScreenshotCopiesTheScreen()
        {
            using var host = new ModulesHost();
            host.Module<IImages, GarmeVan.Modules.Images.Images>();
            var screenshots = host.Module<IScreenshots, GarmeVan.Modules.Screenshots.Screenshots>();
            var screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            var whole = await screenshots.Create();
            Assert.Equal(screen.Width, whole.Width);
            var part = await screenshots.CreateFromRectangle(new GarmeVan.Configuration.Rectangle(10, 10, 30, 20));
            Assert.Equal(20, part.Height);
        }

        [Fact] // script kinds without a runner answer NotImplemented; an unknown file kind is refused
        public async Task ScriptRunnerAnswersKindsWithoutRunner()
        {
            using var host = new ModulesHost();
            var runner = host.Module<IScriptRunner, GarmeVan.Modules.ScriptRunner.ScriptRunner>();
            await Assert.ThrowsAsync<NotImplementedException>(() => runner.Run("1", ScriptType.JavaScript));
            Assert.IsType<ArgumentException>(Record.Exception(() => { runner.Run("1", ScriptType.Batch); }));
            Assert.IsType<ArgumentException>(Record.Exception(() => { runner.RunFromFile("script.txt"); }));
        }

        [Fact] // the input-driver check asks the service (004) over its pipe
        public void PrerequisitesAskTheServiceForTheDriver()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            var driver = HostFake<IGarmeVanServiceKeyboardDriver>.New(out var driverProxy);
            driver.Answers["get_IsGarmeVanDriverActive"] = true;
            using var server = NetPipeServer.MessageServer(name);
            server.Handler.RegisterInstance(driverProxy);
            server.Start();
            using var client = NetPipeClient.MessageClient(name, "runtime");
            Assert.True(client.Start(5000, true));
            using var host = new ModulesHost();
            host.Container.RegisterInstance<global::JsonRPC.MessageClient>(client);
            var prerequisites = host.Module<IPrerequisites, GarmeVan.Modules.Prerequisites.Prerequisites>();
            Assert.Equal(new[] { "IsAdmin", "IsGarmeVanInputDriverActive" }, prerequisites.All.Select(p => p.Id));
            Assert.True(prerequisites.All[1].IsFullfilled);
        }
    
        [Fact] // a page's request reaches another process's pipe as JSON and its answer comes back as JSON
        public void MessageClientProxyRequestsOverThePipe()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            using var server = NetPipeServer.MessageServer(name);
            server.Handler.RegisterInstance(new GarmeVan.Common.FileSystem.FileSystem(server.Handler));
            server.Start();
            using var host = new ModulesHost();
            var proxies = host.Module<GarmeVan.Modules.Contracts.MessageClientProxies.IMessageClientProxies, GarmeVan.Modules.MessageClientProxies.MessageClientProxies>();
            var proxy = proxies.Create(name);
            var method = global::JsonRPC.RPCAttribute.GetName(typeof(GarmeVan.Common.FileSystem.IFileSystem)) + ".exists";
            Assert.Equal("true", proxy.Request(method, Newtonsoft.Json.JsonConvert.SerializeObject(new[] { System.IO.Path.GetTempPath() })));
            Assert.True(proxy.IsConnected);
            proxies.RemoveAll(new[] { proxy });
        }
    
        [Fact] // the cameras 042 finds (AForge stand-in) hand their frames to the runtime as images
        public async Task VideoCapturingGrabsAnImage()
        {
            if (!AForge.Video.DirectShow.FilterInfoCollection.StandInCameras.Any())
                AForge.Video.DirectShow.FilterInfoCollection.StandInCameras.Add("Cam A");
            using var host = new ModulesHost();
            host.Module<IImages, GarmeVan.Modules.Images.Images>();
            var capturing = host.Module<GarmeVan.Modules.Contracts.VideoCapturing.IVideoCapturing, GarmeVan.Modules.VideoCapturing.VideoCapturing>();
            var device = capturing.Devices[0];
            var image = await device.GrabImage();
            Assert.Equal(device.Resolution.Width, image.Width);
            Assert.False(device.IsCapturing);
        }
    }
}
