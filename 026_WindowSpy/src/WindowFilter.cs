/*
 * Edits a single window filter rule and evaluates it against a Window. The nested Filter holds the
 * rule's state; the WindowFilter control mirrors it in combo boxes and a text box, and each
 * control's change handler writes straight back into that same Filter instance. In "is" mode the
 * rule tests a boolean window property chosen in type0ComboBox; in "has" mode it matches a regex
 * against a text property or style flags chosen in type1ComboBox. Removing the control is left to
 * the owner through the Remove callback.
 */
using GarmeVan.Windows;
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace WindowSpy
{
    public partial class WindowFilter
        : UserControl
    {
        /// <summary>
        /// Set by the owner and invoked by the X button; if it is unset, clicking does nothing.
        /// </summary>
        public Action Remove;

        /// <summary>
        /// Filter is a class, so a filter passed in is edited in place and its owner sees every
        /// change without copying.
        /// </summary>
        private readonly Filter filter;

        public class Filter
        {
            public bool Negate;
            public string RegexText
            {
                get => regexText;
                // The pattern is compiled first and the text is stored only if that succeeds. An
                // invalid pattern shows an error box and leaves the previous regex and text in
                // place, while the text box keeps the invalid entry.
                set
                {
                    try
                    {
                        regex = new Regex(value, RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                        regexText = value;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            /// <summary>
            /// Boolean types ignore the regex. Text types match the regex against the property,
            /// treating null as an empty string. Style types read the window long and match against
            /// the string form of the Vanara style enum, so a pattern names styles rather than
            /// numbers.
            /// </summary>
            public bool IsMatch(Window window)
            {
                bool pass = false;

                switch (Type.ToLowerInvariant())
                {
                    case "title":
                        pass = regex.IsMatch(window.Title ?? "");
                        break;
                    case "class":
                        pass = regex.IsMatch(window.Class ?? "");
                        break;
                    case "module path":
                        pass = regex.IsMatch(window.ModulePath ?? "");
                        break;
                    case "windowstyle":
                        var flags = (User32.WindowStyles)User32.GetWindowLong(window.Hwnd, User32.WindowLongFlags.GWL_STYLE);
                        pass = regex.IsMatch(flags.ToString());
                        break;
                    case "windowstyleex":
                        User32.WindowStylesEx exFlags = (User32.WindowStylesEx)User32.GetWindowLong(window.Hwnd, User32.WindowLongFlags.GWL_EXSTYLE);
                        pass = regex.IsMatch(exFlags.ToString());
                        break;
                    case "visible":
                        pass = window.IsVisible;
                        break;
                    case "destroyed":
                        pass = window.IsDestroyed;
                        break;
                    case "taskbar visible":
                        pass = window.IsTaskbarWindow;
                        break;
                    case "uwp window":
                        pass = window.IsUwpWindow;
                        break;
                    // An unknown Type passes every window and returns before Negate is applied, so
                    // a negated unknown type still passes.
                    default:
                        return true;
                }

                if (Negate)
                {
                    pass = !pass;
                }

                return pass;
            }

            /// <summary>
            /// The defaults describe "is Visible" with a match-all pattern. Is selects the mode:
            /// true uses the boolean types, false the regex types.
            /// </summary>
            private Regex regex = new Regex(".*", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            public bool Is = true;
            public string Type = "Visible";
            public string regexText = ".*";
        }

        public WindowFilter(Filter filter = null)
        {
            // A null argument gives a default filter.
            filter = filter ?? new Filter();
            this.filter = filter;
            InitializeComponent();

            // Setting SelectedItem raises the change handlers, which write the same values back
            // into filter. Neither type box has a selection yet, so
            // isOrHasComboBox_SelectedIndexChanged leaves Type unchanged.
            isOrHasComboBox.SelectedItem = filter.Is ? "is" : "has";
            negateComboBox.SelectedItem = filter.Negate ? "not" : "\u00A0";

            if (filter.Is)
            {
                type0ComboBox.SelectedItem = filter.Type;
            }
            else
            {
                type1ComboBox.SelectedItem = filter.Type;
            }

            textBox1.Text = filter.RegexText;

            UpdateVisibilities();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            Remove?.Invoke();
        }

        /// <summary>
        /// Both type boxes share this handler, which reads the box for the current mode rather than
        /// the sender.
        /// </summary>
        private void typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (filter.Is)
            {
                filter.Type = (string)type0ComboBox.SelectedItem;
            }
            else
            {
                filter.Type = (string)type1ComboBox.SelectedItem;
            }
        }

        private void isOrHasComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching mode takes Type from the newly shown box only if that box has a selection.
            // For example, going from "is Visible" to "has" when type1ComboBox has never been set
            // keeps Type "Visible", so IsMatch still tests visibility.
            filter.Is = (string)isOrHasComboBox.SelectedItem != "has";
            var selected = (string)(filter.Is ? type0ComboBox.SelectedItem : type1ComboBox.SelectedItem);
            if (selected != null)
            {
                filter.Type = selected;
            }
            UpdateVisibilities();
        }

        /// <summary>
        /// Both type boxes sit at the same position, so only one is shown; the "of" label and the
        /// pattern box appear only in "has" mode.
        /// </summary>
        private void UpdateVisibilities()
        {
            if (!filter.Is)
            {
                type0ComboBox.Visible = false;
                type1ComboBox.Visible = true;
                label2.Visible = true;
                textBox1.Visible = true;
            }
            else
            {
                type1ComboBox.Visible = false;
                type0ComboBox.Visible = true;
                label2.Visible = false;
                textBox1.Visible = false;
            }
        }

        private void negateComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the blank entry, meaning no negation.
            filter.Negate = negateComboBox.SelectedIndex != 0;
        }

        private void textBox1_Leave(object sender, EventArgs e)
        {
            // The pattern is committed only when focus leaves the box, not on each keystroke.
            filter.RegexText = textBox1.Text;
        }
    }
}
