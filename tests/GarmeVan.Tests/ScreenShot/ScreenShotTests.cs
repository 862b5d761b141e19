using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using ScreenShot.Screenshots;
using Xunit;

namespace GarmeVan.Tests.ScreenShot
{
    // Needs an X display (xvfb-run) for Screen and CopyFromScreen under Mono.
    public class ScreenShotTests
    {
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private static int Run(params string[] args) =>
            (int)typeof(Screenshots).Assembly.EntryPoint.Invoke(null, new object[] { args });

        [Fact]
        public void CaptureIsEncoded()
        {
            // Unscaled: libgdiplus gives new bitmaps 0 DPI, so ResizeImage's SetResolution fails under Mono (host edge).
            var file = Path.Combine(Dir, "a.jpg");

            Screenshots.CreateFromRectangle(new Rectangle(0, 0, 80, 60), file, ScreenShotFileType.Auto, 0, 0, 0.5f);

            using (var image = Image.FromFile(file))
                Assert.Equal(new Size(80, 60), image.Size);
        }

        [Fact]
        public void MonitorListingReachesDisplaySettings()
        {
            var e = Assert.Throws<TargetInvocationException>(() => Run(Path.Combine(Dir, "list.txt")));

            Assert.Contains("User32Api.EnumDisplaySettings", e.InnerException.StackTrace);
        }

        [Theory]
        [InlineData(-2, new[] { "png", "high", "10" })]
        [InlineData(-1, new[] { "png", "high", "10", "10", "0", "0", "d", "a.png", "b.png", "i.txt", "6" })]
        [InlineData(-1, new[] { "png", "high", "10", "10", "0", "0", "d", "a.png", "b.png", "i.txt", "1" })]
        [InlineData(1, new[] { "png", "high", "10", "10", "0", "0", "d", "a.png", "b.png", "", "0" })]
        public void MainRejectsBadArguments(int code, string[] args)
        {
            Assert.Equal(code, Run(args));
        }
    }
}
