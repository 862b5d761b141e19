using System;
using System.Linq;
using System.Windows.Forms;
using GarmeVan.Windows;

namespace WindowSpy
{
    using Windows = GarmeVan.Windows.Windows;

    /// <summary>
    /// A window's properties and actions; the related windows (parent, owner, root, children) can be picked, which shows
    /// them here and tells <see cref="OnActiveWindowChanged"/>.
    /// </summary>
    public class WindowProperties : Form
    {
        public static event Action<Window> OnActiveWindowChanged;

        private readonly Windows windows;
        private readonly ListView propertiesView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly ListBox relatedList = new ListBox { Dock = DockStyle.Bottom, Height = 120 };
        private Window window;

        public WindowProperties(Windows windows, Window window)
        {
            this.windows = windows;
            Width = 600;
            Height = 600;
            propertiesView.Columns.Add("Property", 180);
            propertiesView.Columns.Add("Value", 380);
            relatedList.DoubleClick += (sender, e) =>
            {
                if (relatedList.SelectedItem is Window picked)
                {
                    ShowWindow(picked);
                    OnActiveWindowChanged?.Invoke(picked);
                }
            };

            var actions = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            actions.Controls.Add(ActionButton("Highlight", w => Highlighter.Flash(w, 1000)));
            actions.Controls.Add(ActionButton("Activate", w => w.SwitchToWindow()));
            actions.Controls.Add(ActionButton("Minimize", w => w.IsMinimized = true));
            actions.Controls.Add(ActionButton("Maximize", w => w.IsMaximized = true));
            actions.Controls.Add(ActionButton("Restore", w => w.Restore()));
            actions.Controls.Add(ActionButton("Close", w => w.Close(false)));
            actions.Controls.Add(ActionButton("Refresh", ShowWindow));

            Controls.Add(propertiesView);
            Controls.Add(relatedList);
            Controls.Add(actions);
            ShowWindow(window);
        }

        private Button ActionButton(string text, Action<Window> action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) => action(window);
            return button;
        }

        private void ShowWindow(Window shown)
        {
            window = shown;
            Text = shown.ToString();
            propertiesView.Items.Clear();
            foreach (var property in typeof(Window).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).OrderBy(p => p.Name))
            {
                string value;
                try
                {
                    value = Convert.ToString(property.GetValue(shown));
                }
                catch (Exception exception)
                {
                    value = "<" + (exception.InnerException ?? exception).Message + ">";
                }
                propertiesView.Items.Add(new ListViewItem(new[] { property.Name, value }));
            }

            relatedList.Items.Clear();
            foreach (var related in Related(shown))
                relatedList.Items.Add(related);
        }

        private static Window[] Related(Window shown)
        {
            try
            {
                return new[] { shown.Parent, shown.Owner, shown.Root }.Concat(shown.Children).Concat(shown.OwnedWindows)
                    .Where(w => w != null && w != shown).Distinct().ToArray();
            }
            catch (Exception)
            {
                return new Window[0];
            }
        }
    }
}
