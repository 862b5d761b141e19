/*
 * Loads its XAML and, once the view becomes visible, gives keyboard focus to the element that
 * raised the visibility event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarmeVan.Startup.Ui.Views.Dialogs
{
    /// <summary>
    /// The <see cref="NewInputDeviceView" /> type.
    /// </summary>
    public sealed partial class NewInputDeviceView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NewInputDeviceView" /> class.
        /// </summary>
        public NewInputDeviceView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The sender is cast to IInputElement, so this handler must be attached to an element that
        /// implements it.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This tests the view's own Visibility property, not the event's new value.
            if (this.Visibility == Visibility.Visible)
            {
                // Focus is queued at Render priority, so it runs after the newly shown element has
                // been laid out and can take focus.
                this.Dispatcher.BeginInvoke(new Action(() => Keyboard.Focus((IInputElement)sender)), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        #endregion
    }
}
