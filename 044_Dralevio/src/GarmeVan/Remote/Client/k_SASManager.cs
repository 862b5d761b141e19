using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using Dralevio.Framework.Diagnostic;


namespace GarmeVan.Remote.Client
{
    public class k_SASManager
    {
        // Logger

        private static readonly ILogger logger = LoggerFactory.Default.Create(
            "GarmeVan.Remote.Client.Security.k_SASManager");

        // Construction

        private k_SASManager()
        {
            this.requestEvent = new AutoResetEvent(false);
            this.responseEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "OrganaSvcSAS::KillSASEvent");

            this.thread = new Thread(this.ThreadProc);
            this.thread.Name = "OrganaNative SAS Thread";
            this.thread.Start();

            logger.Info("OrganaNative.nativeDotNET.Windows.Security.k_SASManager() :: Thread started");
        }

        // Public Interface

        public static k_SASManager QueryInstance()
        {
            lock (k_SASManager.instanceLock)
            {
                k_SASManager.instanceCount++;
                if (k_SASManager.instanceCount == 1)
                    k_SASManager.instance = new k_SASManager();
            }

            return k_SASManager.instance;
        }

        public static void ReleaseInstance()
        {
            lock (k_SASManager.instanceLock)
            {
                if (k_SASManager.instanceCount == 0)
                    throw new InvalidOperationException();

                k_SASManager.instanceCount--;
                if (k_SASManager.instanceCount == 0)
                {
                    k_SASManager.instance.Shutdown();
                    k_SASManager.instance = null;
                }
            }
        }

        // Internal logic

        private void ThreadProc()
        {
            try
            {
                WaitHandle[] waitSet =
                    new WaitHandle[] 
                    { 
                        this.requestEvent, 
                        this.responseEvent
                    };

                while (WaitHandle.WaitAny(waitSet) != 0)
                {
                    try
                    {
                        SendSAS(0);

                        int win32Error = Marshal.GetLastWin32Error();
                        if (win32Error != 0)
                            throw new Win32Exception(win32Error);

                        logger.Debug("SendSAS is successful");
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "OrganaNative.nativeDotNET.Windows.Security.k_SASManager.ThreadProc() :: caught an exceptionn: {0}", ex.Message);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "OrganaNative.nativeDotNET.Windows.Security.k_SASManager.ThreadProc() caught an exception: " + ex.Message);
            }
        }

        private void Shutdown()
        {
            logger.Debug("GarmeVan.Remote.Client.Security.k_SASManager.Shutdown() :: Releasing native SAS manager DLL");

            AutoResetEvent ev = Interlocked.Exchange(ref this.requestEvent, null);

            if (ev != null)
            {
                try
                {
                    ev.Set();
                    this.thread.Join(TimeSpan.FromSeconds(5));

                    ev.Close();
                    this.responseEvent.Close();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "OrganaNative.nativeDotNET.Windows.Security.k_SASManager.Shutdown() :: caught an exception: " + ex.Message);
                }
                this.requestEvent = null;
                this.responseEvent = null;
                this.thread = null;
            }

            logger.Info("GarmeVan.Remote.Client.Security.k_SASManager.Shutdown() finished");
        }


        // static varables

        static k_SASManager instance = null;
        static int instanceCount = 0;
        static object instanceLock = new Object();

        // variables

        AutoResetEvent requestEvent;
        EventWaitHandle responseEvent;
        Thread thread;

        // DLLImport

        [DllImport("sas.dll", EntryPoint = "SendSAS", SetLastError = true, ExactSpelling = true)]
        static internal extern void SendSAS(int asUser);
    }
}
