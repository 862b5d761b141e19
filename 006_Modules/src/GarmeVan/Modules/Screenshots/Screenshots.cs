using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Screenshots;
using System.Drawing;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Screenshots
{
    public class Screenshots : IScreenshots
    {
        private readonly GarmeVan.Modules.Contracts.Images.IImages _images;

        public Screenshots(IImages images)
        {
            _images = images;
        }

        public Task<IImage> Create()
        {
            return CreateFromRawArea(new RawArea(0, 0, 1, 1, UnitMode.Percentage, MonitorReference.None));
        }

        public Task<IImage> CreateFromArea(IArea area) 
        {
            return CreateFromRectangle(area.Bounds);
        }

        public Task<IImage> CreateFromRawArea(RawArea rawArea)
        {
            return CreateFromRectangle(rawArea.ScreenRect);
        }

        public Task<IImage> CreateFromRectangle(GarmeVan.Configuration.Rectangle rectangle)
        {
            return Task.Run(() => {
                var screenshot = new Bitmap(rectangle.Width, rectangle.Height);

                using(var graphics = Graphics.FromImage(screenshot))
                {
                    graphics.CopyFromScreen(rectangle.Left, rectangle.Top, 0, 0, screenshot.Size, CopyPixelOperation.SourceCopy);
                }

                return _images.CreateFromBitmap(screenshot, true);
            });
        }
    }
}
