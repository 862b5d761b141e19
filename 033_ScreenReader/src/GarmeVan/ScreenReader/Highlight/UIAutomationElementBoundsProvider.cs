using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Highlight
{
    /// <summary>
    /// The bounds of a UI Automation element for a highlighter: the cached bounds until
    /// <see cref="UpdatePropertiesAsync"/> reads the current ones. Equal for the same element.
    /// </summary>
    public sealed class UIAutomationElementBoundsProvider : IBoundsProvider
    {
        private readonly UIAutomationElement element;
        private readonly object syncRoot = new object();
        private Rectangle? boundingRectangle;
        private bool? isOffscreen;

        private UIAutomationElementBoundsProvider(UIAutomationElement element)
        {
            this.element = element;
            boundingRectangle = element.Properties.BoundingRectangle.Value;
            isOffscreen = element.Properties.IsOffscreen.Value;
        }

        public static IBoundsProvider Get(UIAutomationElement element)
        {
            return element == null ? null : new UIAutomationElementBoundsProvider(element);
        }

        public Rectangle? BoundingRectangle
        {
            get
            {
                lock (syncRoot)
                    return boundingRectangle;
            }
        }

        public bool? IsOffscreen
        {
            get
            {
                lock (syncRoot)
                    return isOffscreen;
            }
        }

        public Task UpdatePropertiesAsync(CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var bounds = element.Properties.BoundingRectangle.CurrentValue;
                var offscreen = element.Properties.IsOffscreen.CurrentValue;
                lock (syncRoot)
                {
                    boundingRectangle = bounds;
                    isOffscreen = offscreen;
                }
            }, ct);
        }

        public override bool Equals(object obj) => obj is UIAutomationElementBoundsProvider other && Equals(element, other.element);

        public override int GetHashCode() => element.GetHashCode();
    }
}
