/*
 * Small draggable window that shows the time left on the MaximumDuration timer, polling it once a
 * second after loading until the window closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Timers;
using GarmeVan.WPF.Controls;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    public partial class RemainingSessionTime
    {
        private readonly ITimer _timer;
        private readonly RemainingSessionTimeViewModel _viewModel;
        private bool _closed;
        private bool _initialized;

       
        public RemainingSessionTime(IContainer container, ITimers timers)
        {
            _timer = timers.Find(TimerNames.MaximumDuration);
            _viewModel = container.New<RemainingSessionTimeViewModel>();
            // Without that timer the window shows a fixed 5 seconds and the polling loop never
            // starts.
            _viewModel.RemainingTime = TimeSpan.FromSeconds(_timer?.RemainingSeconds ?? 5);
            DataContext = _viewModel;

            lock (GlobalWpfLock.SyncRoot)
            {
                InitializeComponent();
            }

            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            _closed = true;
        }

        /// <summary>
        /// The loop resumes on the UI thread after each await, and the closed flag is checked only
        /// before the delay, so one more update can follow closing.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            while (!_closed && _timer != null)
            {
                await Task.Delay(1000);
                _viewModel.RemainingTime = TimeSpan.FromSeconds(_timer.RemainingSeconds);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
