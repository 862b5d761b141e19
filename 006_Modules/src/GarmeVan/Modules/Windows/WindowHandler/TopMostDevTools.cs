/*
 * Keeps matching windows always on top. The constructor adds one rule matching a resolved title
 * and module, without excluding GarmeVan's own windows, and enables the handler, which the base
 * class runs on title changes and window creation.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Windows.WindowHandler
{
    public class TopMostDevTools : WindowHandlerBase<IWindowRule>
    {

        #region Constructors

        public TopMostDevTools(IWindows windows) : base(windows, WindowHandlerTrigger.Title | WindowHandlerTrigger.Creation)
        {
            AddRule(new WindowRule
            {
                Filter = new WindowFilter
                {
                    Title = StringResolver.GetString(-1889650177), Module = StringResolver.GetString(-1889650240), IgnoreGarmeVanWindows = false
                }
            });
            Enabled = true;
        }

        #endregion Constructors
        #region Protected Methods

        protected override async Task HandleAsync(IWindow window, IWindowRule rule)
        {
            // Yields first, so the flag is set in a continuation rather than synchronously inside
            // the caller.
            await Task.Yield();
            window.IsTopMost = true;
        }

        #endregion Protected Methods
    }
}
