/*
 * Shows toast messages in a window pinned to the right edge of the work area, falling back to the
 * main area and then the primary monitor, and sizes it from that area's bounds. Messages arrive
 * through AddToastMessage from any thread, move to the UI dispatcher, are re-sorted by Priority,
 * and remove themselves when their own close event fires. The window follows the work area: it
 * first waits for the area to be created, then tracks its changes, and drops both subscriptions on
 * close. Once loaded, it asks the window registry to keep it on top.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.ToastMessages;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.WPF;
using GarmeVan.WPF.Controls;

namespace GarmeVan.Modules.ToastMessages
{
    public partial class ToastMessagesView : GarmeVanWindow
    {
        private readonly ObservableCollection<ToastMessage> toastMessages = new ObservableCollection<ToastMessage>();

        private readonly IAreas areas;

        private readonly ILogger logger;

        private readonly IWindows windows;

        private IArea? workArea;

        public ToastMessagesView(IAreas areas, IWindows windows, ILogger logger)
        {
            this.logger = logger;
            this.areas = areas;
            this.windows = windows;

            // Subscribed before the first layout so a work area created later still causes
            // repositioning; the Area getter drops this subscription once the work area is found.
            this.areas.AreaCreated += this.OnAreaCreated;

            lock (GlobalWpfLock.SyncRoot)
            {
                InitializeComponent();
            }

            this.Closed += this.OnClosed;
            // Bindings in the XAML resolve against this window, for example the ToastMessages
            // collection.
            this.DataContext = this;

            // Sizes the window right away from whatever area exists now.
            this.OnAreaChanged();
        }

        private IArea? Area
        {
            get
            {
                // The work area is fetched lazily, and each read retries until it exists. The
                // subscription below happens once, because workArea stays non-null afterwards.
                if (this.workArea == null)
                {
                    this.workArea = this.areas.WorkArea;
                    if (this.workArea != null)
                    {
                        this.workArea.AreaChanged += this.WorkAreaOnAreaChanged;
                        this.areas.AreaCreated -= this.OnAreaCreated;
                    }
                }

                return this.workArea ?? this.areas.Main ?? this.areas.PrimaryMonitor;
            }
        }

        // ReSharper disable UnusedMember.Global
        public ObservableCollection<ToastMessage> ToastMessages => this.toastMessages;

        private void OnAreaCreated(IArea area, string id)
        {
            if (id == KnownAreaNames.WorkArea)
            {
                this.OnAreaChanged();
            }
        }

        private void WorkAreaOnAreaChanged(IArea area)
        {
            this.OnAreaChanged();
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            // Detaches from both event sources so a closed window gets no more repositioning
            // calls.
            this.areas.AreaCreated -= this.OnAreaCreated;
            if (this.workArea != null)
            {
                this.workArea.AreaChanged -= this.WorkAreaOnAreaChanged;
            }
        }

        public void AddToastMessage(ToastMessage toastMessage)
        {
            // The collection is bound to the UI, so it is changed on the dispatcher thread. Other
            // callers re-enter through an InvokeAsync that is not awaited, so the message may
            // appear after this call returns.
            if (this.Dispatcher.CheckAccess())
            {
                // The closed handler lets the message remove itself when it closes.
                toastMessage.AddClosedHandler(this.OnRequestRemoveToastMessage);
                this.ToastMessages.Add(toastMessage);
                this.ToastMessages.Sort(it => it.Priority, true);
            }
            else
            {
                this.Dispatcher.InvokeAsync(() => this.AddToastMessage(toastMessage));
            }
        }

        private void RemoveToastMessage(ToastMessage toastMessage)
        {
            if (this.Dispatcher.CheckAccess())
            {
                toastMessage.RemoveClosedHandler(this.OnRequestRemoveToastMessage);
                this.ToastMessages.Remove(toastMessage);
            }
            else
            {
                this.Dispatcher.InvokeAsync(() => this.RemoveToastMessage(toastMessage));
            }
        }

        private void OnRequestRemoveToastMessage(IToastMessage toastMessage)
        {
            // Only ToastMessage instances get this handler, in AddToastMessage, so the cast
            // matches them.
            this.RemoveToastMessage((ToastMessage)toastMessage);
        }

        private void OnAreaChanged()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (this.Area == null)
                {
                    return;
                }

                var area = this.Area.Bounds;
                // Width is a quarter of the area clamped to 200..500: 1920 gives 480, 2560 gives
                // 500, 600 gives 200. Height is three quarters, so 1080 gives 810.
                var width = Math.Max(200.0f, Math.Min(500.0f, area.Width * 0.25f));
                var height = area.Height * 0.75f;
                // The right edges line up; top is 0 rather than the area's own top.
                this.DpiAwareLeft = area.Right - width;
                this.DpiAwareTop = 0;
                this.DpiAwareWidth = width;
                this.DpiAwareHeight = height;
            }
            else
            {
                this.Dispatcher.InvokeAsync(this.OnAreaChanged);
            }
        }

        private void SessionMessages_StackPanel_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Whenever the content height changes, as when a toast is added or removed, the view
            // jumps to the bottom.
            if (e.Source is ScrollViewer scrollViewer && e.ExtentHeightChange != 0)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight);
            }
        }

        private void MainBorderMouseEventFire(object sender, MouseButtonEventArgs e)
        {
            // Only elements whose DataContext is a toast react; the click runs that toast's
            // command with no parameter.
            if ((sender as FrameworkElement)?.DataContext is not ToastMessage toastMessage)
            {
                return;
            }

            toastMessage.ClickCommand.Execute(null);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The native handle is needed to find this window in the registry, so this runs on
            // load. The lookup result is assumed non-null.
            this.windows.FindByHandle(new WindowInteropHelper(this).Handle.ToInt64())!.SetZOrderPreference(ZOrderPreference.Top);
        }
    }
}
