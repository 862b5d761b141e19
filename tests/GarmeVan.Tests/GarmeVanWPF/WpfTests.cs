using System.IO;
using System.Threading.Tasks;
using GarmeVan.WPF;
using GarmeVan.WPF.Controls;
using GarmeVan.WPF.ViewModels;
using Xunit;

namespace GarmeVan.Tests.GarmeVanWPF
{
    public class WpfTests
    {
        static string Svg(string body)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".svg");
            File.WriteAllText(path, "<svg xmlns=\"http://www.w3.org/2000/svg\" " + body + "</svg>");
            return path;
        }

        [Fact]
        public void RendersAnSvgFileToAnImage()
        {
            var path = Svg("viewBox=\"0 0 40 20\"><rect width=\"40\" height=\"20\" fill=\"red\"/>");
            using (var image = SvgHelper.AsImage(path, 32))
                Assert.Equal(new[] { 32, 32 }, new[] { image.Width, image.Height });
            using (var natural = SvgHelper.AsImage(path))
                Assert.Equal(new[] { 40, 20 }, new[] { natural.Width, natural.Height });
        }

        [Fact] // each load is a copy of the cached document; a file without view box gets one from its bounds
        public void LoadsCopiesAndSetsAnEmptyViewBoxFromTheBounds()
        {
            var path = Svg("><rect x=\"2\" y=\"3\" width=\"10\" height=\"5\"/>");
            var first = SvgHelper.Load(path);
            Assert.True(first.ViewBox.Width >= 10 && first.ViewBox.Height >= 5); // the bounds, stroke included
            first.Width = 99;
            File.Delete(path);
            Assert.NotEqual(99, SvgHelper.Load(path).Width.Value);
            SvgHelper.ClearCache();
            Assert.Throws<FileNotFoundException>(() => SvgHelper.Load(path));
        }

        [Fact]
        public async Task CommandRunsItsAsyncDelegateAndTellsChanges()
        {
            var ran = new TaskCompletionSource<object>();
            bool allowed = false, told = false;
            var command = new SimpleCommand(o => { ran.SetResult(o); return ran.Task; }, o => allowed);
            command.CanExecuteChanged += (s, e) => told = true;
            Assert.False(command.CanExecute(null));
            allowed = true;
            command.FireChanged();
            Assert.True(told && command.CanExecute(null));
            command.Execute("x");
            Assert.Equal("x", await ran.Task);
        }
    }
}
