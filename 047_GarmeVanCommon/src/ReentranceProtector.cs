using System;

namespace GarmeVan.Common
{
    public class ReentranceProtector
    {
        #region Methods
        public IDisposable Lock()
        {
            lock (_sync)
            {
                if (_isLocked)
                    return null;

                _isLocked = true;
                return new LockFire(this);
            }
        }
        #endregion

        #region Non-Public Methods

        private readonly object _sync = new object();
        private bool _isLocked;

        private void ReleaseLock()
        {
            lock (_sync)
            {
                _isLocked = false;
            }
        }

        #endregion

        #region inners

        internal sealed class LockFire : IDisposable
        {
            private readonly ReentranceProtector _reentranceProtector;

            public LockFire(ReentranceProtector reentranceProtector)
            {
                _reentranceProtector = reentranceProtector;
            }

            #region IDisposable Members

            public void Dispose()
            {
                _reentranceProtector.ReleaseLock();
            }

            #endregion
        }
        #endregion
    }
}
