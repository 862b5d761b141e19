/*
 * Forwards each observed traffic text to a caller-supplied delegate, so the base observer's
 * repeat-filtered output can go anywhere without writing a subclass.
 */
using System;

namespace CCTalk
{
    public class ActionCommandObserver : CommandObserver
    {
        private readonly Action<string> onObservedCallback;
        
        public ActionCommandObserver(bool omitRepeatingPollCommand, Action<string> callback)
            : base(omitRepeatingPollCommand)
        {
            onObservedCallback = callback;
        }

        protected override void OnObserved(string text)
        {
            // Invoke on a null callback throws NullReferenceException, so the constructor needs a
            // non-null delegate.
            onObservedCallback.Invoke(text);
        }
    }
}
