using System;

using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Common.Components;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;

namespace GarmeVan.Remote.Client.Screenshot
{
    public class ScreenshotComponent : IComponent
    {
        private static readonly ILogger logger = LoggerFactory.Default.Create(
            "Dralevio.Longinus.Client.Screenshot.ScreenshotComponent");

        private IScreenshotManager manager;

        public ScreenshotComponent()
        {
        }

        public void Initialize(IServiceLocator svLocator, object arguments)
        {
            manager = new ScreenshotManager();

            logger.Info("CABase.nativeDotNET.Screenshot.ScreenshotComponent is initialized");
        }

        public object FindService(Type type)
        {
            if (type == typeof(IScreenshotManager))
                return this.manager;
            
            return null;
        }

        public void Dispose()
        {
        }
    }
}
