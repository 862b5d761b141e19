/*
 * Records log messages, keeps the most recent ones in a fixed-size ring, and hands each message to
 * MessageWritten subscribers on the thread pool. Every level-specific overload funnels into Write.
 * The short overloads use type 0, the facility given at construction, and no parameters.
 * LastMessages and Write share the list under the same lock, so the readable snapshot and the ring
 * index stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dralevio.Common.LogMessages
{
	public class k_MessageLog : IMessageLog
	{
		private readonly string ms_AppFacility;
		private readonly List<ILogMessage> mk_LastMessageList;
		private int mi_FirstMessageIndex;

		public k_MessageLog(string as_AppFacility, int ai_LastMessageCount)
		{
			ms_AppFacility = as_AppFacility;
			// The list capacity is the ring size; Write never adds past it, so the list does not
			// grow.
			mk_LastMessageList = new List<ILogMessage>(ai_LastMessageCount);
			mi_FirstMessageIndex = 0;
		}

        public void Write(
			short aw_Type,
			e_LogLevel ae_Level,
			string as_Facility,
			string as_Text,
			IDictionary<string, string> ak_Parameters
		) {
			var lk_LogMessage = new k_LogMessage(DateTime.UtcNow, aw_Type, ae_Level, as_Facility, as_Text, ak_Parameters);

			lock (mk_LastMessageList) {
                // Until the capacity is reached, messages are appended. After that, the oldest
                // slot is overwritten and the start index advances, wrapping to 0. For example,
                // with size 3, messages A, B, C, D leave the list as [D, B, C] with start index 1.
                // A capacity of 0 stores nothing.
                if (mk_LastMessageList.Count < mk_LastMessageList.Capacity) {
                    mk_LastMessageList.Add(lk_LogMessage);
                }
                else if (mk_LastMessageList.Count > 0) {
                    mk_LastMessageList[mi_FirstMessageIndex] = lk_LogMessage;
                    if (++mi_FirstMessageIndex == mk_LastMessageList.Count)
                        mi_FirstMessageIndex = 0;
                }
			}

			// async invocation of sinks
			var action = MessageWritten;
			if (action != null)
				Task.Run(() => action(lk_LogMessage));
		}
        
		public void Notification(
            short aw_Type,
            string as_Facility,
			string as_Text,
			IDictionary<string, string> ak_Parameters
		) {
            Write(aw_Type, e_LogLevel.Notification, as_Facility, as_Text, ak_Parameters);
		}

		public void Warning(
			short aw_Type,
			string as_Facility,
			string as_Text,
			IDictionary<string, string> ak_Parameters
		) {
			Write(aw_Type, e_LogLevel.Warning, as_Facility, as_Text, ak_Parameters);
		}

		public void Error(
			short aw_Type,
			string as_Facility,
			string as_Text,
			IDictionary<string, string> ak_Parameters
		) {
			Write(aw_Type, e_LogLevel.Error, as_Facility, as_Text, ak_Parameters);
		}

        public void Notification(string as_Text) {
            Write(0, e_LogLevel.Notification, ms_AppFacility, as_Text, null);
        }

        public void Warning(string as_Text) {
            Write(0, e_LogLevel.Warning, ms_AppFacility, as_Text, null);
        }

        public void Error(string as_Text) {
            Write(0, e_LogLevel.Error, ms_AppFacility, as_Text, null);
        }

        // Public Events (1) 

        public event LogMessageHandler MessageWritten;

        // Properties (2) 

        public string DefaultFacility => ms_AppFacility;

        public IEnumerable<ILogMessage> LastMessages {
			get {
				lock (mk_LastMessageList)
					return mk_LastMessageList.Skip(mi_FirstMessageIndex).Concat(mk_LastMessageList.Take(mi_FirstMessageIndex)).ToArray();
			}
		}
	}
}
