/*
 * Keeps a capped list of log rows and a filtered view over that list. A row passes the filter only
 * if its facility, level and type are not forbidden. A facility that is missing from
 * KnownFacilities passes only while AllowUnknownFacilities is true. Any change to the four
 * collections, or to the flag, refreshes the view so the filter is applied again. AddLogEntry
 * splits each entry into rows through LogEntryViewModel.FromLogEntry before storing them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Modules.Debug
{
    public class LogViewerViewModel
    {
        public readonly ObservableCollection<string> ForbiddenFacilities = new ObservableCollection<string>();
        public readonly ObservableCollection<LogLevel> ForbiddenLogLevels = new ObservableCollection<LogLevel>();
        public readonly ObservableCollection<LogType> ForbiddenLogTypes = new ObservableCollection<LogType>();
        public readonly ObservableCollection<string> KnownFacilities = new ObservableCollection<string>();
        private readonly ObservableCollection<LogEntryViewModel> logEntries = new ObservableCollection<LogEntryViewModel>();
        private readonly ICollectionView filteredLogEntries;
        private bool? isSpecialLogger;
        private bool allowUnknownFacilities;

        public LogViewerViewModel()
        {
            // This is the default view that WPF keeps for the collection, so the filter applies to
            // every binding that uses that default view.
            this.filteredLogEntries = CollectionViewSource.GetDefaultView(this.LogEntries);
            this.FilteredLogEntries.Filter = item => IsAllowed((item as LogEntryViewModel).LogEntry);
            this.ForbiddenFacilities.CollectionChanged += (sender, args) => this.Refresh();
            this.ForbiddenLogLevels.CollectionChanged += (sender, args) => this.Refresh();
            this.ForbiddenLogTypes.CollectionChanged += (sender, args) => this.Refresh();
            this.KnownFacilities.CollectionChanged += (sender, args) => this.Refresh();
        }

        public bool AllowUnknownFacilities
        {
            get
            {
                return this.allowUnknownFacilities;
            }
            set
            {
                if (this.allowUnknownFacilities == value)
                    return;
                this.allowUnknownFacilities = value;
                this.Refresh();
            }
        }

        public ObservableCollection<LogEntryViewModel> LogEntries
        {
            get
            {
                return this.logEntries;
            }
        }

        public ICollectionView FilteredLogEntries
        {
            get
            {
                return this.filteredLogEntries;
            }
        }

        private void Refresh()
        {
            this.FilteredLogEntries.Refresh();
        }

        public void AddLogEntry(LogEntry logEntry)
        {
            foreach (var entry in LogEntryViewModel.FromLogEntry(logEntry))
            {
                this.LogEntries.Add(entry);
                // The cap of 2000 counts rows, not entries. The oldest rows go first, so the rows
                // of an older entry can be removed only partly.
                if (this.LogEntries.Count > 2000)
                    this.LogEntries.RemoveAt(0);
            }
        }

        public void AddLogEntries(LogEntry[] logEntries)
        {
            // An empty array returns at once. A null array throws when Length is read.
            if (logEntries.Length == 0)
                return;

            foreach (var logEntry in logEntries)
                AddLogEntry(logEntry);
        }

        private bool IsAllowed(LogEntry logEntry)
        {
            // Any facility that is not listed in KnownFacilities counts as unknown. For example,
            // with KnownFacilities empty and AllowUnknownFacilities false, every entry is hidden.
            this.isSpecialLogger = !this.KnownFacilities.Contains(logEntry.Facility);
            var facilitiesForbidden = ForbiddenFacilities.Contains(logEntry.Facility) || (this.isSpecialLogger.GetValueOrDefault() && !this.AllowUnknownFacilities);
            var levelsForbidden = ForbiddenLogLevels.Contains(logEntry.Level);
            var typesForbidden = ForbiddenLogTypes.Contains(logEntry.Type);
            // The entry is hidden if any one of the three checks forbids it.
            if (facilitiesForbidden || levelsForbidden)
            {
                return false;
            }
            return !typesForbidden;
        }
    }
}
