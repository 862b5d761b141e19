using System;
using System.Collections.Generic;
#if !NETMICRO
#endif

namespace CCTalk
{
    public abstract class CommandObserver
    {
        public static CommandObserver Default;

        private readonly bool omitRepeatingPollCommand;
        private readonly Dictionary<string, string> ccTalkTrafficLogCache = new Dictionary<string, string>();

        protected CommandObserver(bool omitRepeatingPollCommand)
        {
            this.omitRepeatingPollCommand = omitRepeatingPollCommand;
        }

        public void ClearPollCache()
        {
            if (!omitRepeatingPollCommand)
            {
                return;
            }

            lock (ccTalkTrafficLogCache)
            {
                ccTalkTrafficLogCache.Clear();
            }
        }

        public void OnObserved(CommandObserverBlock block)
        {
            var text = block.ToString().TrimEnd(Array.Empty<char>());
            if (omitRepeatingPollCommand)
            {
                lock (ccTalkTrafficLogCache)
                {
                    string previousText;
                    if (block.IsRepeatingCommandBlock && ccTalkTrafficLogCache.TryGetValue(block.Source, out previousText) && previousText == text)
                    {
                        return;
                    }

                    ccTalkTrafficLogCache[block.Source] = text;
                }
            }

            OnObserved(text);
        }

        protected abstract void OnObserved(string text);
    }
}
