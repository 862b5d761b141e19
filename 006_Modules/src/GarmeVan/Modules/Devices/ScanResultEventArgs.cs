/*
 * Wraps one scan's data and lets a handler mark it valid or invalid, which signals waitHandle so
 * an internal waiter can continue. Dispose also signals the handle before disposing it. The shared
 * lock and the _disposed flag keep SetValidity from signaling a handle that has already been
 * disposed.
 */
using System.Threading;

namespace GarmeVan.Modules.Devices
{
    public class ScanResultEventArgs : IScanResultEventArgs
    {
        private bool _isValid;
        private bool _disposed;
        private readonly string _data;
        internal readonly ManualResetEvent waitHandle = new ManualResetEvent(false);

        public ScanResultEventArgs(string data)
        {
            _data = data;
        }

        public bool IsValid
        {
            get { return _isValid; }
            private set { _isValid = value; }
        }

        public void Dispose()
        {
            lock (this)
            {
                waitHandle.Set();
                waitHandle.Dispose();
                _disposed = true;
            }
        }

        public string Data => _data;
        public bool HasData => Data != string.Empty;

        public void MarkValid()
        {
            SetValidity(true);
        }

        public void MarkInvalid()
        {
            SetValidity(false);
        }

        private void SetValidity(bool isValid)
        {
            lock (this)
            {
                IsValid = isValid;
                // Validity is still recorded after disposal; only the signal is skipped.
                if (_disposed) return;
                waitHandle.Set();
            }
        }
    }
}
