/*
 * Wraps one JSON-RPC statistics entry for display. It passes the entry's fields through and adds
 * formatted strings, plus visibilities that hide empty payloads.
 */
using System;
using System.Windows;
using JsonRPC.Statistics;

namespace GarmeVan.Modules.Debug
{
    public class RPCTrafficEntryViewModel
    {
        private readonly Entry entry;

        public RPCTrafficEntryViewModel(Entry entry)
        {
            this.entry = entry;
        }

        public Visibility SentVisibility
        {
            get
            {
                // The sent payload panel collapses when Sent is null or empty.
                if (string.IsNullOrEmpty(this.entry.Sent))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility ReceivedVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(this.entry.Received))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string Sender => this.entry.Sender;
        public long SentBytes => this.entry.SentBytes;
        public long ReceivedBytes => this.entry.ReceivedBytes;
        public string Sent => this.entry.Sent;
        public string Received => this.entry.Received;
        public DateTime CreatedAtUtc => this.entry.CreatedAtUtc;
        /// <summary>
        /// Shows the time of day of the UTC timestamp, with milliseconds, without converting it to
        /// local time.
        /// </summary>
        public string CreatedAt => this.entry.CreatedAtUtc.ToString("HH:mm:ss.fff");
        /// <summary>
        /// "N0" adds group separators and drops decimals, for example 1234567 becomes "1,234,567"
        /// under an English culture.
        /// </summary>
        public string SentBytesString => this.entry.SentBytes.ToString("N0");
        public string ReceivedBytesString => this.entry.ReceivedBytes.ToString("N0");

        public string TotalBytesString => (this.entry.SentBytes + this.entry.ReceivedBytes).ToString("N0");
        /// <summary>
        /// Unlike TotalBytesString, this gives plain digits with no separators.
        /// </summary>
        public string TotalBytes => (this.entry.SentBytes + this.entry.ReceivedBytes).ToString();
    }
}
