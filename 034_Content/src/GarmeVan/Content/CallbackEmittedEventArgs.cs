/*
 * Holds a callback id and its argument array as read-only event data, which BootstrapHost
 * serializes onto one line for the node process.
 */
using System;

namespace GarmeVan.Content
{
    public sealed class CallbackEmittedEventArgs : EventArgs
    {
        private readonly int callbackId;
        private readonly object[] parameters;

        /// <summary>
        /// Calling with no extra arguments gives an empty Parameters array.
        /// </summary>
        public CallbackEmittedEventArgs(int callbackId, params object[] parameters)
        {
            this.callbackId = callbackId;
            this.parameters = parameters;
        }

        public int CallbackId => this.callbackId;

        public object[] Parameters => this.parameters;
    }
}
