using System;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
    /// <summary>
    /// Helper class for awaiting Done logic until all subtask are allowed to reach this state.
    /// This class prevents leaks of TaskCompletionSources
    /// </summary>
    public class ReadyTaskHandler : IDisposable
    {
        #region Public Properties / Public Methods / Public Events

        public bool IsReady
        {
            get
            {
                lock (_sync)
                {
                    return _isReady;
                }
            }
            set
            {
                lock (_sync)
                {
                    if (value == _isReady)
                        return;

                    _isReady = value;
                    if (_isReady && _tcs != null)
                    {
                        _tcs.SetResult(null);
                        _tcs = null;
                    }
                }
            }
        }

        public Task Task
        {
            get
            {
                lock (_sync)
                {
                    if (_isReady)
                        return Task.CompletedTask;

                    if (_tcs == null)
                        _tcs = new TaskCompletionSource<object>();

                    return _tcs.Task;
                }
            }
        }

        #endregion

        #region Non Public Members

        private readonly object _sync = new object();
        private TaskCompletionSource<object> _tcs;
        private bool _isReady;

        #region IDisposable Members

        public void Dispose()
        {
            lock (_sync)
            {
                if (_tcs == null)
                    return;

                _tcs.SetCanceled();
                _tcs = null;
            }
        }
        #endregion

        #endregion
    }
}
