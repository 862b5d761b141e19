/*
 * Writes each traffic text that passes the base observer's repeat filter to standard output.
 */
using System;

namespace CCTalk
{
    public class ConsoleCommandObserver : CommandObserver
    {
        public ConsoleCommandObserver(bool omitRepeatingPollCommand)
            : base(omitRepeatingPollCommand)
        {
        }

        protected override void OnObserved(string text)
        {
            Console.WriteLine(text);
        }
    }
}
