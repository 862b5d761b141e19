/*
 * Gives a caller its own handle on a shared hidden window that is picked by name. The constructor
 * fetches or creates the shared instance data for that name and passes it to OnPostConstruction.
 * It then forwards the shared window's pre- and post-message events to this object's own
 * PreMessage and PostMessage subscribers. The subscriptions read InstanceData, so they must follow
 * that call.
 */
using System;
using Vanara.PInvoke;

namespace GarmeVan.Common.Module.Dispatchers
{
    public class SharedWindowDispatcher : SharedDispatcherBase<SharedWindowDispatcherInstanceData>
    {
        public event PostWindowMessageEventHandler PostMessage;
        public event PreWindowMessageEventHandler PreMessage;

        /// <summary>
        ///   <para>Initializes a new instance of the <see cref="T:GarmeVan.Common.Module.Dispatchers.SharedWindowDispatcher" /> class.</para>
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="intendedUsage">The intended usage.</param>
        public SharedWindowDispatcher(string name, string intendedUsage) : base(intendedUsage)
        {
            // Dispatchers built with the same name match the same instance data and so share one
            // window; this object is passed along as the usage hint.
            OnPostConstruction(SharedWindowDispatcherInstanceData.GetOrCreateInstanceData(name, this));
            InstanceData.Window.PostMessage += OnWindowPostMessage;
            InstanceData.Window.PreMessage += OnWindowPreMessage;
        }

        public IntPtr WindowHandle => InstanceData?.WindowHandle ?? IntPtr.Zero;

        protected override void OnDispose()
        {
            base.OnDispose();
            InstanceData.Window.PostMessage -= OnWindowPostMessage;
            InstanceData.Window.PreMessage -= OnWindowPreMessage;
        }

        /// <summary>
        /// Returns false when nobody subscribes; with several subscribers, the delegate call
        /// returns the last handler's result.
        /// </summary>
        private bool OnWindowPreMessage(ref System.Windows.Forms.Message msg) => PreMessage != null && PreMessage(ref msg);

        private void OnWindowPostMessage(ref System.Windows.Forms.Message msg) => PostMessage?.Invoke(ref msg);
    }
}
