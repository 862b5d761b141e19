/*
 * Declares a bounds source whose nullable rectangle and off-screen flag are refreshed by a
 * cancellable async update.
 */
using System.Drawing;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Highlight
{
    public interface IBoundsProvider
    {
        Task UpdatePropertiesAsync( System.Threading.CancellationToken ct );
        Rectangle? BoundingRectangle { get; }
        bool? IsOffscreen { get; }
    }
}
