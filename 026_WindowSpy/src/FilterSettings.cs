using System.Collections.Generic;
using System.Windows.Forms;

namespace WindowSpy
{
    /// <summary>Edits the overview's filters: one <see cref="WindowFilter"/> row per filter, rows can be added and removed.</summary>
    public class FilterSettings : Form
    {
        /// <summary>A filter row of the dialog; <see cref="Filters"/> holds the rows after it closed.</summary>
        public class FilterInfo
        {
            public static List<FilterInfo> Filters = new List<FilterInfo>();

            public WindowFilter.Filter Filter;
            public WindowFilter Control;
        }

        private readonly FlowLayoutPanel rows = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };

        public FilterSettings(List<WindowFilter.Filter> filters)
        {
            Text = "Filters";
            Width = 640;
            Height = 400;
            FilterInfo.Filters = new List<FilterInfo>();
            foreach (var filter in filters)
                AddRow(filter);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            var add = new Button { Text = "Add" };
            add.Click += (sender, e) => AddRow(new WindowFilter.Filter());
            var close = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(add);
            buttons.Controls.Add(close);
            Controls.Add(rows);
            Controls.Add(buttons);
            AcceptButton = close;
        }

        private void AddRow(WindowFilter.Filter filter)
        {
            var info = new FilterInfo { Filter = filter, Control = new WindowFilter(filter) };
            info.Control.Remove = () =>
            {
                rows.Controls.Remove(info.Control);
                FilterInfo.Filters.Remove(info);
            };
            FilterInfo.Filters.Add(info);
            rows.Controls.Add(info.Control);
        }
    }
}
