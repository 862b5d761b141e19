using System;

namespace GarmeVan.Common.RawInput
{
    public class RawInputHandler
    {
        #region Properties






        #endregion

        #region Singleton
        private RawInputHandler()
        {
        }

        private static readonly RawInputHandler _instance = new RawInputHandler();

        public static RawInputHandler Instance => _instance;
        #endregion

        #region Methods
        public Func<IRemoteRawInputHandler> GetRemoteRawInputHandler;
        private readonly object _sync = new object();

        public event RawInputKeyboardDataReceivedEventHandler KeyboardDataReceived
        {
            add
            {
                lock (_sync)
                {
                    GetRemoteRawInputHandler().KeyboardDataReceived += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    try
                    {
                        GetRemoteRawInputHandler().KeyboardDataReceived -= value;
                    }
                    catch
                    {
                    }
                }
            }
        }

        public event RawInputMouseDataReceivedEventHandler MouseDataReceived
        {
            add
            {
                lock (_sync)
                {
                    GetRemoteRawInputHandler().MouseDataReceived += value;
                }
            }
            remove
            {
                lock (_sync)
                {
                    try
                    {
                        GetRemoteRawInputHandler().MouseDataReceived -= value;
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

    }
}
