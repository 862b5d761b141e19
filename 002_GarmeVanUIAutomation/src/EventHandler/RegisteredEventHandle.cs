/*
 * Ties a registered event handler to the action that unregisters it, so disposing the handle
 * undoes the registration.
 */
using System;

namespace GarmeVan.UIAutomation.EventHandler
{
    public abstract class RegisteredEventHandle : IDisposable
    {
        private readonly Action onUnregister;

        protected RegisteredEventHandle(Action onUnregister)
        {
            this.onUnregister = onUnregister;
        }

        public void Dispose()
        {
            // Every Dispose call runs the action again, and nothing records that it has already
            // run.
            onUnregister();
        }
    }

    public abstract class RegisteredEventHandle<THandler> : RegisteredEventHandle where THandler : class
    {
        public readonly THandler Handler;

        protected RegisteredEventHandle(THandler handler, Action onUnregister) : base(onUnregister)
        {
            Handler = handler;
        }
    }
}
