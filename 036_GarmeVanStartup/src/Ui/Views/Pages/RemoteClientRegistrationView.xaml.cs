/*
 * Limits a text input to digits and dots. Typed text and pasted text pass through the same regex
 * check, and the input takes focus when the view becomes visible.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarmeVan.Startup.Ui.Views.Pages
{
    /// <summary>
    /// The <see cref="RemoteClientRegistrationView" /> type.
    /// </summary>
    public sealed partial class RemoteClientRegistrationView : UserControl
    {
        #region Fields

        private static readonly Regex IpRegex = new Regex("[^0-9.]+");

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteClientRegistrationView" /> class.
        /// </summary>
        public RemoteClientRegistrationView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the character set is checked: "999..1" also passes, and an empty string has no
        /// match and is allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return !IpRegex.IsMatch(text);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Paste data with no text form is rejected outright.
            if (!e.DataObject.GetDataPresent(typeof(string)))
            {
                e.CancelCommand();
                return;
            }

            // The whole pasted string is tested, so one bad character cancels the entire paste.
            if (!IsTextAllowed((string)e.DataObject.GetData(typeof(string))))
            {
                e.CancelCommand();
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled keeps the typed characters from reaching the text box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // Deferred to Render priority so focus lands after layout.
                this.Dispatcher.BeginInvoke(new Action(() => Keyboard.Focus((IInputElement)sender)), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        #endregion
    }
}
