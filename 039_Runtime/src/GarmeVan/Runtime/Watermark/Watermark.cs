/*
 * Shows one watermark window per monitor while a particular named area exists, and removes the
 * windows on request. All window work runs on a dedicated utility dispatcher, reached through Show
 * and Hide under a shared lock. If Show arrives before the area exists, the request is remembered
 * and replayed when the area is created. Deleting the area hides everything and drops that pending
 * request.
 */
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Modules.Contracts.Areas;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarmeVan.Runtime.Watermark
{
    public sealed class Watermark
    {
        private readonly SharedDispatcher _dispatcher;
        private readonly IAreas _areas;
        private readonly object _syncRoot = new object();
        private readonly List<WatermarkWindow> _watermarkWindows = new List<WatermarkWindow>();
        private bool _visible;
        /// <summary>
        /// Set when Show was requested while no work area was available, so OnAreaCreated knows to
        /// show later; cleared once the windows are shown or hidden.
        /// </summary>
        private bool _showInitiated;
        private IArea _workArea;

        public Watermark(IAreas areas)
        {
            _areas = areas;
            _dispatcher = KnownSharedDispatchers.Utility("Watermark");
            areas.AreaCreated += OnAreaCreated;
            areas.AreaDeleted += OnAreaDeleted;
            _workArea = areas.WorkArea;
        }

        private void OnAreaDeleted(IArea area, string areaName)
        {
            if (areaName != StringTable.aud(-1276462537))
            {
                return;
            }

            lock (_syncRoot)
            {
                _workArea = null;
                // Hide also clears any pending show, so if the area is recreated later the
                // watermark does not return unless Show is called again.
                this.Hide();
            }
        }

        private void OnAreaCreated(IArea area, string areaName)
        {
            if (areaName != StringTable.aud(-1276462537))
            {
                return;
            }

            lock (_syncRoot)
            {
                _workArea = area;
                if (_showInitiated)
                {
                    Show();
                }
            }
        }

        public void Show()
        {
            lock (_syncRoot)
            {
                _dispatcher.Invoke(showWatermarkWindows);
            }
        }

        public void Hide()
        {
            lock (_syncRoot)
            {
                _dispatcher.Invoke(hideWatermarkWindows);
            }
        }

        public void Dispose()
        {
            Hide();
            _areas.AreaCreated -= OnAreaCreated;
            _areas.AreaDeleted -= OnAreaDeleted;
            _dispatcher.Dispose();
        }

        private void showWatermarkWindows()
        {
            // Returns early when already visible, so repeated Show calls do not stack duplicate
            // windows.
            if (_visible)
            {
                return;
            }

            if (_workArea == null)
            {
                _showInitiated = true;
                return;
            }

            _showInitiated = false;
            _visible = true;

            // The screen list is read only at this point; a monitor added later gets no window
            // until a hide and show cycle.
            foreach (var screen in Screen.AllScreens)
            {
                _watermarkWindows.Add(new WatermarkWindow(_workArea, screen));
            }

            foreach (var wm in _watermarkWindows)
            {
                wm.Show();
            }
        }

        private void hideWatermarkWindows()
        {
            if (!_visible)
            {
                return;
            }

            _visible = false;
            _showInitiated = false;
            foreach (var wm in _watermarkWindows)
            {
                wm.Close();
            }

            _watermarkWindows.Clear();
        }
    }
}
