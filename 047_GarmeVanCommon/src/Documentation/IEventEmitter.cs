using System;

namespace GarmeVan.Common.Documentation
{
    /// <summary>
    /// Callback wrapper to remove events easier from .net
    /// </summary>
    public interface CallbackHandle
    {
        /// <summary>
        /// Removes the eventhandler
        /// </summary>
        void Remove();
    }

    /// <summary>
    /// Event emitter interface which handles old and new events.
    /// </summary>
    public interface IEventEmitter
    {
        /// <summary>
        /// Listening on incoming events.
        /// </summary>
        /// <param name="eventName">name of the event, listening on.</param>
        /// <param name="handler">EventHandler, which will be called when event happened</param>
        /// <returns>CallbackHandle with the ability to remove the event</returns>
        CallbackHandle On(string eventName, EventHandler handler);

        /// <summary>
        /// This method will be called only once.
        /// </summary>
        /// <param name="eventName">name of the event, listening on.</param>
        /// <param name="handler">EventHandler, which will be called when event happened</param>
        /// <returns>CallbackHandle with the ability to remove the event</returns>
        CallbackHandle Once(string eventName, EventHandler handler);


        /// <summary>
        /// Removes an event with the name and the handler.
        /// </summary>
        /// <param name="eventName">name of the event, listening on.</param>
        /// <param name="handler">EventHandler, which will be called when event happened</param>
        void Off(string eventName, EventHandler handler);
    }
}
