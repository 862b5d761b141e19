#if !NETMICRO
using System.Diagnostics;
#endif

namespace CCTalk
{
    public class TraceCommandObserver : CommandObserver
    {
        public TraceCommandObserver(bool omitRepeatingPollCommand)
            : base(omitRepeatingPollCommand)
        {
        }

        protected override void OnObserved(string text)
        {
            Trace.WriteLine(text);
        }
    }
}
