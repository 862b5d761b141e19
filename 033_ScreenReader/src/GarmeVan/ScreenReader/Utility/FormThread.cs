using System;
using System.Threading;
using System.Windows.Forms;

namespace GarmeVan.ScreenReader.Utility
{
    /// <summary>
    /// Manages a form running on its own, non-UI, non-ThreadPool thread.
    /// After creation, the thread will be running an open instance of the form.
    /// You can access the form instance through the <see cref="Form"/> property.
    /// </summary>
    /// <remarks>
    /// Threading is restricted for UI elements.
    /// One thread, one message pump.
    /// Where possible, this code will run through the message pump one time, and one time only before the message pump is ready to communicate with the base thread via public methods on the form.
    /// </remarks>
    /// <returns>A <c>Form</c> instance running on a brand new message pump, alone by itself.</returns>
    /// <exception cref="ArgumentNullException"><c>creator</c> is <c>null</c>.</exception>
    public sealed class FormThread<TForm> : IDisposable
        where TForm : Form
    {
        /// <summary>
        /// Synchronization object for launch and exit ops.
        /// </summary>
        private readonly object formLock = new object();

        private readonly Func<TForm> formCreator;
        private Thread thread;
        private TForm form;
        private readonly ThreadPriority priority;
        private readonly ManualResetEvent formReady = new ManualResetEvent(initialState: false);

        /// <param name="creator">Callback that creates the form.</param>
        /// <param name="threadPriority">Thread priority. Defaults to <see cref="ThreadPriority.Normal"/>.</param>
        public FormThread(Func<TForm> creator, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            priority = threadPriority;
            formCreator = creator ?? throw new ArgumentNullException(nameof(creator));
        }

        /// <summary>
        /// Holds the form associated with this thread.
        /// If the form hasn't been loaded yet, reading this property will block until it is loaded.
        /// </summary>
        public TForm Form
        {
            get
            {
                // WaitOne will block the thread until formReady is Set. The Set function is called when the form has loaded.
                lock (formLock)
                {
                    this.formReady.WaitOne();
                    return this.form;
                } // lock
            } // getter
        } // property Form

        /// <summary>
        /// Starts the form running on its own thread.
        /// </summary>
        /// <returns>The form created by the <c>creator</c> callback that was passed to our constructor.</returns>
        public TForm Start()
        {
            lock (formLock)
            {
                if (thread != null)
                {
                    return this.form;
                }

                using (var waitHandle = new ManualResetEvent(initialState: false))
                {
                    thread = new Thread(() =>
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);

                        form = (TForm)formCreator();

                        // Attach handler to Load event.
                        form.Load += (o, e) =>
                       {
                           this.formReady.Set();
                       };

                        // Mark as ready to run code.
                        waitHandle.Set();

                        Application.Run(form);

                        // Clean-up.
                        lock (formLock)
                        {
                            this.form = null;
                        } // lock
                    })
                    { Name = ".NET UI Thread", IsBackground = true, Priority = this.priority };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();

                    waitHandle.WaitOne(); // Wait for run code to actually run
                }
            }

            return this.form;
        }

        public void Dispose()
        {
            lock (formLock)
            {
                // UI thread may not be created yet.
                if (this.form != null)
                {
                    ((Control)this.form).Invoke((Action)(() =>
                   {
                       form.Close();
                   }));
                } // if

                this.form = null;
                this.thread = null;
                this.formReady.Dispose();
            } // lock
        } // method Dispose
    } // class FormThread
} // namespace
