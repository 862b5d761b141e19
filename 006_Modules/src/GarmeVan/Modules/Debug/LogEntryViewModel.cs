/*
 * Turns one log entry into a flat set of display rows: one row per text line, followed by one
 * hidden row per parameter. FromLogEntry builds the rows, and every row after the first points to
 * the first row as its parent. The first row is the header and holds the parameter rows, so it can
 * reveal them. Visibility reads the parent's expanded flag, so ExpandTextCommand sets that flag
 * and then raises a change notice on each parameter row. The brush properties pick colours from
 * the entry's level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Modules.Debug
{
    public class LogEntryViewModel : ViewModelBase
    {
        private SimpleCommand expandTextCommand;
        /// <summary>
        /// Set only on the first row. It holds the parameter rows that ExpandTextCommand reveals,
        /// and stays empty when the entry has no parameters.
        /// </summary>
        private LogEntryViewModel[] expandParameter;
        /// <summary>
        /// Read only through a child's parent reference. Nothing in this class resets it, so once
        /// the rows are expanded they stay expanded.
        /// </summary>
        private bool expanded;
        private readonly string text;
        private readonly string parameterName;
        private readonly LogEntryViewModel parent;
        private readonly LogEntry logEntry;

        private LogEntryViewModel(LogEntry logEntry, LogEntryViewModel parent, string text, string parameterName)
        {
            this.logEntry = logEntry;
            this.parent = parent;
            this.text = text;
            this.parameterName = parameterName;
        }

        public static LogEntryViewModel[] FromLogEntry(LogEntry logEntry)
        {
            var lines = logEntry.Text.Split(new[] {"\n"}, System.StringSplitOptions.None);
            if (lines.Length == 0)
                lines = new[] {string.Empty};

            var result = new List<LogEntryViewModel>();
            var parameters = new List<LogEntryViewModel>();

            LogEntryViewModel parent = null;
            foreach (var line in lines)
            {
                // The first row gets a null parent and then becomes the parent for every later
                // row. TrimEnd removes whitespace left by the split, so "a\r\nb" yields the rows
                // "a" and "b".
                var entry = new LogEntryViewModel(logEntry, parent, line.TrimEnd(), null);
                if (parent == null)
                    parent = entry;
                result.Add(entry);
            }

            if (logEntry.Parameters?.Any() == true)
            {
                foreach (var parameter in logEntry.Parameters.Keys)
                {
                    // Parameter rows carry a null text, which marks them as parameter rows. Text
                    // then falls back to GetParameterString, and Visibility then depends on
                    // whether the header is expanded.
                    var entry = new LogEntryViewModel(logEntry, parent, null, parameter);
                    result.Add(entry);
                    parameters.Add(entry);
                }
            }

            // The parameter rows are handed only to the first row, which is the row that shows the
            // expand control.
            if (parent != null)
                parent.expandParameter = parameters.ToArray();
            return result.ToArray();
        }

        public LogEntry LogEntry => logEntry;

        public string Facility => LogEntry.Facility;

        public LogLevel Level => LogEntry.Level;

        public string Text => text ?? GetParameterString();

        public System.DateTime UtcTime => LogEntry.TimeUTC;

        public System.DateTime LocalTime => UtcTime.ToLocalTime();

        private string GetParameterString()
        {
            var keys = LogEntry.Parameters.Keys.ToArray();
            // Pads each name to the longest key so that the values line up. With the keys "id" and
            // "count", len is 5, and the row for "id" reads "\tid   \t" followed by its value.
            var len = keys.Max(x => x.Length);

            return "\t" + parameterName.PadRight(len) + "\t" + LogEntry.Parameters[parameterName];
        }

        public string LocalTimeShort => LocalTime.ToString("d-MMM HH:mm:ss.fff");

        public Visibility Visibility
        {
            get
            {
                // Text rows are always shown. A parameter row always has a non-null parent, so the
                // parent's expanded flag decides whether it is shown.
                if (text != null)
                    return Visibility.Visible;
                if (parent.expanded)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility HeaderVisibility
        {
            get
            {
                // Only the first row of an entry has no parent, so only that row shows the header.
                return parent == null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ExpandVisibility
        {
            get
            {
                // Shown only on a header row that has at least one parameter and has not yet been
                // expanded, so it disappears after a single use.
                return parent == null && this.expandParameter != null && this.expandParameter.Any() && !this.expanded ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public SimpleCommand ExpandTextCommand
        {
            get
            {
                // The command is created lazily and cached, so each binding gets the same
                // instance.
                return this.expandTextCommand ?? (this.expandTextCommand = new SimpleCommand(_ =>
                {
                    this.expanded = true;
                    OnPropertyChanged(nameof(this.ExpandVisibility));
                    foreach (var parameter in this.expandParameter)
                    {
                        // Each parameter row raises the notice for its own Visibility, because
                        // that property reads the header's flag and would not refresh on its own.
                        parameter.OnPropertyChanged(nameof(this.Visibility));
                    }
                }, null));
            }
        }

        public SolidColorBrush Background
        {
            get
            {
                // White for every level except Warn, Error and Fatal, which get yellow, red and a
                // dark red.
                var color = Colors.White;
                switch (this.Level)
                {
                    case LogLevel.Warn:
                        color = Color.FromRgb(255, 255, 0);
                        break;
                    case LogLevel.Error:
                        color = Color.FromRgb(255, 0, 0);
                        break;
                    case LogLevel.Fatal:
                        color = Color.FromRgb(196, 0, 64);
                        break;
                }
                return new SolidColorBrush(color);
            }
        }

        public SolidColorBrush AlternativeBackground
        {
            get
            {
                // Each case is a slightly darker shade of its counterpart in Background.
                var color = Color.FromRgb(245, 245, 245);
                switch (this.Level)
                {
                    case LogLevel.Warn:
                        color = Color.FromRgb(245, 245, 0);
                        break;
                    case LogLevel.Error:
                        color = Color.FromRgb(245, 0, 0);
                        break;
                    case LogLevel.Fatal:
                        color = Color.FromRgb(186, 0, 54);
                        break;
                }
                return new SolidColorBrush(color);
            }
        }

        public SolidColorBrush Foreground
        {
            get
            {
                // Trace and Debug are grey, and Warn is dark red. Error and Fatal use white and
                // yellow so that text stays readable on their red backgrounds.
                var color = Colors.Black;
                switch (this.Level)
                {
                    case LogLevel.Trace:
                        color = Color.FromRgb(170, 170, 170);
                        break;
                    case LogLevel.Debug:
                        color = Color.FromRgb(119, 119, 119);
                        break;
                    case LogLevel.Info:
                        color = Colors.Black;
                        break;
                    case LogLevel.Warn:
                        color = Color.FromRgb(192, 0, 0);
                        break;
                    case LogLevel.Error:
                        color = Colors.White;
                        break;
                    case LogLevel.Fatal:
                        color = Colors.Yellow;
                        break;
                }
                return new SolidColorBrush(color);
            }
        }
    }
}
