/*
 * Declares factory delegates that take a cancellation token and return a task, with or without a
 * result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Utility
{
    public delegate Task SingleTaskCreator(CancellationToken ct);
    public delegate Task<T> SingleTaskCreator<T>(CancellationToken ct);
}
