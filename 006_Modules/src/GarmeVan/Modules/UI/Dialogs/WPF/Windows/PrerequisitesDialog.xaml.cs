/*
 * Code-behind for the prerequisites dialog: it builds its view model from the container and binds
 * it. Any mouse or key activity cancels the auto-close countdown by clearing ShowProgressBar. The
 * close button, Escape and a finished countdown animation all close the window through ForceClose.
 */
using System.Windows;
using System.Windows.Input;
using DryIoc;
using GarmeVan.Common;
using GarmeVan.WPF.Controls;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    public partial class PrerequisitesDialog
    {
        private readonly PrerequisitesDialogViewModel _viewModel;

        public PrerequisitesDialog(IContainer container)
        {
            _viewModel = container.New<PrerequisitesDialogViewModel>();
            DataContext = _viewModel;
            Closed += OnClosed;

            // InitializeComponent runs under the shared lock, so XAML loading is serialized with
            // any other code holding GlobalWpfLock.SyncRoot.
            lock (GlobalWpfLock.SyncRoot)
            {
                InitializeComponent();
            }
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            // Clearing the flag on close keeps a later animation completion from calling
            // ForceClose again.
            _viewModel.ShowProgressBar = false;
        }

        private Point? _lastMousePosition;

        private void PrerequisitesDialog_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_viewModel.ShowProgressBar)
            {
                var currentMousePosition = Mouse.GetPosition(this);
                if (!_lastMousePosition.HasValue)
                {
                    // The first move only records the origin, and it is never updated, so distance
                    // is measured from that first point: moving from (0,0) to (6,8) gives 10 and
                    // cancels the countdown.
                    _lastMousePosition = currentMousePosition;
                }

                var dx = currentMousePosition.X - _lastMousePosition.Value.X;
                var dy = currentMousePosition.Y - _lastMousePosition.Value.Y;
                var distance = System.Math.Sqrt(dx * dx + dy * dy);
                if (distance >= 10)
                {
                    _viewModel.ShowProgressBar = false;
                }
            }
        }

        private void OnPrerequisitesDialogMouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ShowProgressBar = false;
        }

        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            ForceClose();
        }

        private void OnAutoCloseAnimationCompleted(object sender, System.EventArgs e)
        {
            // Closing only while the flag is still set means any earlier mouse or key activity
            // stops the auto-close.
            if (_viewModel.ShowProgressBar)
            {
                ForceClose();
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            _viewModel.ShowProgressBar = false;

            if (e.Key == Key.Escape)
            {
                ForceClose();
            }
        }
    }
}
