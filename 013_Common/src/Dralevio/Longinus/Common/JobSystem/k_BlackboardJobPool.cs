/*
 * Keeps jobs, their send state and their responses as expiring entries in a blackboard, under
 * three key families: JobInfo for unsent jobs, SentJobInfo for sent ones, and Response, each keyed
 * by job id. A job enters through AddJobInfo, MarkAsSent moves its entry from JobInfo to
 * SentJobInfo, and AddResponse marks the job sent and stores the response with the expiration of
 * the sent entry. The read methods GetJobInfoResponse, GetJobInfoResponses and GetResponse may
 * write as well: when a job's timeout has passed and no response is stored, they store and return
 * a timeout error response. All blackboard access is serialized on one sync object, each handler
 * list has its own lock, and handlers are invoked after those locks are released.
 */
using NLog;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Longinus.Common.JobSystem
{
	public class k_BlackboardJobPool : IJobPool, IDisposable
	{
		/// <summary>
		/// Schema version kept under the blackboard's "Version" key and checked by the constructor.
		/// </summary>
		public const int mi_Version = 1;

		private IBlackboard mk_Blackboard;
		/// <summary>
		/// Handlers as (method prefix, handler) pairs in registration order; registration rejects
		/// prefixes that are prefixes of one another, so at most one entry can match a given
		/// method.
		/// </summary>
		private LinkedList<KeyValuePair<string, JobReceivedHandler>> mk_JobHandlers = new LinkedList<KeyValuePair<string, JobReceivedHandler>>();
		private LinkedList<KeyValuePair<string, ResponseReceivedHandler>> mk_ResponseHandlers = new LinkedList<KeyValuePair<string, ResponseReceivedHandler>>();

		/// <summary>
		/// Resolves the blackboard from the manager by key prefix, then runs the version check of
		/// the other constructor.
		/// </summary>
		public k_BlackboardJobPool(IBlackboardManager ak_BlackboardManager, string as_KeyPrefix) : this(ak_BlackboardManager.Get(as_KeyPrefix))
		{
		}

		/// <summary>
		/// Guards every blackboard read and write. Monitor locks are reentrant, so
		/// GetJobInfoResponse and GetResponse can call GetJobInfo while already holding it.
		/// </summary>
		private object mk_SyncRoot = new object();

		public k_BlackboardJobPool(IBlackboard ak_Blackboard)
		{
			if(ak_Blackboard == null)
			{
				throw new ArgumentNullException("ak_Blackboard");
			}
			this.mk_Blackboard = ak_Blackboard;
			int li_Version;
			// Example: with no stored version or a stored 0, it writes 1; a stored 1 is left as
			// is; a stored 2 throws below.
			if(!this.mk_Blackboard.TryGetValue<int>("Version", out li_Version) || li_Version < mi_Version)
			{
				this.mk_Blackboard.SetValue("Version", mi_Version);
			}
			else if(li_Version > mi_Version)
			{
				throw new Exception("The Blackboard version is not supported (" + li_Version.ToString() + "), expected: " + mi_Version.ToString() + ".");
			}
		}

		private static NLog.Logger mk_Logger = NLog.LogManager.GetLogger("Dralevio.Longinus.Common.JobSystem.k_BlackboardJobPool");

		/// <summary>
		/// Looks under JobInfo first and falls back to SentJobInfo, so one id finds the job whether
		/// or not it has been sent.
		/// </summary>
		public k_JobInfo GetJobInfo(string as_Id)
		{
			lock(this.mk_SyncRoot)
			{
				k_JobInfo result;
				if(!this.mk_Blackboard.TryGetValue<k_JobInfo>(k_BlackboardPath.Combine("JobInfo", as_Id), out result))
				{
					this.mk_Blackboard.TryGetValue<k_JobInfo>(k_BlackboardPath.Combine("SentJobInfo", as_Id), out result);
				}
				return result;
			}
		}

		/// <summary>
		/// Projects the combined results, so it can store timeout responses as a side effect, as
		/// GetJobInfoResponses does.
		/// </summary>
		public List<k_JobInfo> GetJobInfos(string as_MethodPrefix, e_JobStateSelection ae_StateSelection)
		{
			return (from ak_Item in this.GetJobInfoResponses(as_MethodPrefix, ae_StateSelection)
			select ak_Item.JobInfo).ToList<k_JobInfo>();
		}

		/// <summary>
		/// Returns null for an unknown id. When no response is stored, HandleResponseTimeout
		/// returns null while the job is still within its timeout; otherwise it stores a timeout
		/// error that expires at the job's TimeoutDateUtc.
		/// </summary>
		public k_JobInfoResponse GetJobInfoResponse(string as_Id)
		{
			lock(this.mk_SyncRoot)
			{
				k_JobInfo lk_JobInfo = this.GetJobInfo(as_Id);
				if(lk_JobInfo == null)
				{
					return null;
				}
				k_Response lk_Response;
				if(!this.mk_Blackboard.TryGetValue<k_Response>(k_BlackboardPath.Combine("Response", as_Id), out lk_Response))
				{
					lk_Response = this.HandleResponseTimeout(lk_JobInfo, lk_JobInfo.TimeoutDateUtc);
				}
				return new k_JobInfoResponse
				{
					JobInfo = lk_JobInfo,
					Response = lk_Response
				};
			}
		}

		public List<k_JobInfoResponse> GetJobInfoResponses(string as_MethodPrefix, e_JobStateSelection ae_StateSelection)
		{
			lock(this.mk_SyncRoot)
			{
				IEnumerable<KeyValuePair<string, r_Expirable>> enumerable = null;
				switch(ae_StateSelection)
				{
				case e_JobStateSelection.ResponseAvailable:
				case e_JobStateSelection.All:
					// ResponseAvailable scans both families, and the check further down drops jobs
					// that have no response.
					enumerable = this.mk_Blackboard.FindAll(k_BlackboardPath.Combine("JobInfo", "*")).Concat(this.mk_Blackboard.FindAll(k_BlackboardPath.Combine("SentJobInfo", "*")));
					break;
				case e_JobStateSelection.NotSent:
					enumerable = this.mk_Blackboard.FindAll(k_BlackboardPath.Combine("JobInfo", "*"));
					break;
				case e_JobStateSelection.Sent:
					enumerable = this.mk_Blackboard.FindAll(k_BlackboardPath.Combine("SentJobInfo", "*"));
					break;
				default:
					throw new ArgumentException("Value not supported.", "ae_StateSelection");
				}
				// Maps job id to stored response. The id is found by cutting off the length of the
				// Response key for an empty id, so it matches whatever separator Combine inserts.
				Dictionary<string, r_Expirable> dictionary = this.mk_Blackboard.FindAll(k_BlackboardPath.Combine("Response", "*")).ToDictionary(ak_Item => ak_Item.Key.Substring(k_BlackboardPath.Combine("Response", string.Empty).Length), ak_Item => ak_Item.Value);
				List<k_JobInfoResponse> list = new List<k_JobInfoResponse>();
				foreach(KeyValuePair<string, r_Expirable> current in enumerable)
				{
					// Assumes every value under JobInfo and SentJobInfo is a k_JobInfo; a null
					// prefix matches every method.
					k_JobInfo lk_JobInfo = (k_JobInfo)current.Value.Value;
					if(as_MethodPrefix == null || lk_JobInfo.Job.Method.StartsWith(as_MethodPrefix))
					{
						k_Response lk_Response = null;
						r_Expirable expirable;
						if(dictionary.TryGetValue(lk_JobInfo.Job.Id, out expirable))
						{
							lk_Response = (k_Response)expirable.Value;
						}
						else
						{
							// Unlike the single-id lookups, a timeout response made here expires
							// with the job entry's blackboard expiration and not with its
							// TimeoutDateUtc.
							lk_Response = this.HandleResponseTimeout(lk_JobInfo, current.Value.ExpirationTime);
						}
						// Every other selection keeps jobs without a response, with Response set
						// to null.
						if(ae_StateSelection != e_JobStateSelection.ResponseAvailable || lk_Response != null)
						{
							list.Add(new k_JobInfoResponse
							{
								JobInfo = lk_JobInfo,
								Response = lk_Response
							});
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// A stored response wins. Otherwise a known job gets a timeout response once its timeout
		/// has passed, and an unknown or still pending job yields null.
		/// </summary>
		public k_Response GetResponse(string as_Id)
		{
			lock(this.mk_SyncRoot)
			{
				k_Response result;
				if(this.mk_Blackboard.TryGetValue<k_Response>(k_BlackboardPath.Combine("Response", as_Id), out result))
				{
					return result;
				}
				k_JobInfo k_JobInfo = this.GetJobInfo(as_Id);
				if(k_JobInfo != null)
				{
					return this.HandleResponseTimeout(k_JobInfo, k_JobInfo.TimeoutDateUtc);
				}
			}
			return null;
		}

		public List<k_Response> GetResponses(string as_MethodPrefix)
		{
			return (from ak_Item in this.GetJobInfoResponses(as_MethodPrefix, e_JobStateSelection.ResponseAvailable)
			where ak_Item.Response != null
			select ak_Item.Response).ToList<k_Response>();
		}

		/// <summary>
		/// The duplicate check covers the unsent and sent entries only. The entry expires after
		/// ar_InfoTimeout. The handler is looked up and run after the sync lock is released; an
		/// exception it throws is logged and swallowed, and the job stays stored.
		/// </summary>
		public void AddJobInfo(k_JobInfo ak_JobInfo, TimeSpan ar_InfoTimeout)
		{
			JobReceivedHandler value;
			lock(this.mk_SyncRoot)
			{
				if(this.mk_Blackboard.ContainsKey(k_BlackboardPath.Combine("JobInfo", ak_JobInfo.Job.Id)) || this.mk_Blackboard.ContainsKey(k_BlackboardPath.Combine("SentJobInfo", ak_JobInfo.Job.Id)))
				{
					throw new ArgumentException("A job or response with the id " + ak_JobInfo.Job.Id + " does already exist.", "ak_JobInfo");
				}
				this.mk_Blackboard.Set(k_BlackboardPath.Combine("JobInfo", ak_JobInfo.Job.Id), ak_JobInfo, ar_InfoTimeout);
			}
			value = null;
			lock(this.mk_JobHandlers)
			{
				// Picks the first entry whose key is a prefix of the method. When nothing matches,
				// FirstOrDefault yields a default pair whose Value is null.
				value = this.mk_JobHandlers.FirstOrDefault(ak_Item => ak_JobInfo.Job.Method.StartsWith(ak_Item.Key)).Value;
			}
			if(value != null)
			{
				try
				{
					value(ak_JobInfo.Job);
				}
				catch(Exception ex)
				{
					k_BlackboardJobPool.mk_Logger.Error(ex, "Error during processing of job handler: " + ex);
				}
			}
		}

		/// <summary>
		/// MarkAsSent runs first, so a response to a job still under JobInfo moves it to
		/// SentJobInfo. Example: for job "7" the response is stored under Response/7 and expires
		/// with SentJobInfo/7. If no job with the id exists in either state, this throws and
		/// nothing is stored.
		/// </summary>
		public void AddResponse(k_Response ak_Response)
		{
			k_JobInfo lk_SentJobInfo;
			ResponseReceivedHandler value;
			lock(this.mk_SyncRoot)
			{
				this.MarkAsSent(ak_Response.Id);
				DateTime result;
				if(!this.mk_Blackboard.TryGet<k_JobInfo>(k_BlackboardPath.Combine("SentJobInfo", ak_Response.Id), out lk_SentJobInfo, out result))
				{
					throw new ArgumentOutOfRangeException("ak_Response", "The response has no matching job.");
				}
				this.mk_Blackboard.Set(k_BlackboardPath.Combine("Response", ak_Response.Id), ak_Response, result);
			}
			value = null;
			lock(this.mk_ResponseHandlers)
			{
				value = this.mk_ResponseHandlers.FirstOrDefault(ak_Item => lk_SentJobInfo.Job.Method.StartsWith(ak_Item.Key)).Value;
			}
			if(value != null)
			{
				try
				{
					value(lk_SentJobInfo.Job, ak_Response);
				}
				catch(Exception ex)
				{
					// The response stays stored even if its handler fails.
					k_BlackboardJobPool.mk_Logger.Error(ex, "Error during processing of response handler: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Copies the whole expiring value, so the original expiration carries over, and writes the
		/// new key before removing the old one. Returns false when no unsent entry exists, which
		/// includes a job that is already sent.
		/// </summary>
		public bool MarkAsSent(string as_Id)
		{
			lock(this.mk_SyncRoot)
			{
				r_Expirable value;
				if(!this.mk_Blackboard.TryGetValue(k_BlackboardPath.Combine("JobInfo", as_Id), out value))
				{
					return false;
				}
				this.mk_Blackboard[k_BlackboardPath.Combine("SentJobInfo", as_Id)] = value;
				this.mk_Blackboard.Remove(k_BlackboardPath.Combine("JobInfo", as_Id));
			}
			return true;
		}

		public bool RemoveJob(string as_Id)
		{
			lock(this.mk_SyncRoot)
			{
				// The non-short-circuit | runs all three removals and returns true if any of them
				// removed a key.
				return this.mk_Blackboard.Remove(k_BlackboardPath.Combine("JobInfo", as_Id)) | this.mk_Blackboard.Remove(k_BlackboardPath.Combine("SentJobInfo", as_Id)) | this.mk_Blackboard.Remove(k_BlackboardPath.Combine("Response", as_Id));
			}
		}

		public void RegisterJobHandler(string as_MethodPrefix, JobReceivedHandler ak_JobHandler)
		{
			if(as_MethodPrefix == null)
			{
				throw new ArgumentNullException("as_MethodPrefix");
			}
			if(ak_JobHandler == null)
			{
				throw new ArgumentNullException("ak_JobHandler");
			}
			lock(this.mk_JobHandlers)
			{
				// Rejects a prefix when it or a registered one is a prefix of the other. With
				// "Net." registered, "Net.Ping" and "Ne" are rejected and "Netx" is accepted. An
				// empty prefix conflicts with every existing entry.
				string key = this.mk_JobHandlers.FirstOrDefault(ak_Item => ak_Item.Key.StartsWith(as_MethodPrefix) || as_MethodPrefix.StartsWith(ak_Item.Key)).Key;
				if(key != null)
				{
					throw new ArgumentException("The provided method prefix (" + as_MethodPrefix + ") is in conflict with the already registered method prefix (" + key + ").", "as_MethodPrefix");
				}
				this.mk_JobHandlers.AddLast(new KeyValuePair<string, JobReceivedHandler>(as_MethodPrefix, ak_JobHandler));
			}
		}

		public void RegisterResponseHandler(string as_MethodPrefix, ResponseReceivedHandler ak_ResponseHandler)
		{
			if(as_MethodPrefix == null)
			{
				throw new ArgumentNullException("as_MethodPrefix");
			}
			if(ak_ResponseHandler == null)
			{
				throw new ArgumentNullException("ak_ResponseHandler");
			}
			lock(this.mk_ResponseHandlers)
			{
				// Uses the same conflict rule as job handlers.
				string key = this.mk_ResponseHandlers.FirstOrDefault(ak_Item => ak_Item.Key.StartsWith(as_MethodPrefix) || as_MethodPrefix.StartsWith(ak_Item.Key)).Key;
				if(key != null)
				{
					throw new ArgumentException("The provided method prefix (" + as_MethodPrefix + ") is in conflict with the already registered method prefix (" + key + ").", "as_MethodPrefix");
				}
				this.mk_ResponseHandlers.AddLast(new KeyValuePair<string, ResponseReceivedHandler>(as_MethodPrefix, ak_ResponseHandler));
			}
		}

		/// <summary>
		/// Removes every entry holding this delegate, whatever its prefix. Delegate != compares
		/// targets and methods. The next node is taken before the current one is removed, so the
		/// walk goes on. Returns true if at least one entry was removed.
		/// </summary>
		public bool UnregisterJobHandler(JobReceivedHandler ak_JobHandler)
		{
			if(ak_JobHandler == null)
			{
				throw new ArgumentNullException("ak_JobHandler");
			}
			lock(this.mk_JobHandlers)
			{
				int count = this.mk_JobHandlers.Count;
				LinkedListNode<KeyValuePair<string, JobReceivedHandler>> linkedListNode = this.mk_JobHandlers.First;
				while(linkedListNode != null)
				{
					if(linkedListNode.Value.Value != ak_JobHandler)
					{
						linkedListNode = linkedListNode.Next;
					}
					else
					{
						LinkedListNode<KeyValuePair<string, JobReceivedHandler>> node = linkedListNode;
						linkedListNode = linkedListNode.Next;
						this.mk_JobHandlers.Remove(node);
					}
				}
				return this.mk_JobHandlers.Count < count;
			}
		}

		public bool UnregisterResponseHandler(ResponseReceivedHandler ak_ResponseHandler)
		{
			if(ak_ResponseHandler == null)
			{
				throw new ArgumentNullException("ak_ResponseHandler");
			}
			lock(this.mk_ResponseHandlers)
			{
				int count = this.mk_ResponseHandlers.Count;
				LinkedListNode<KeyValuePair<string, ResponseReceivedHandler>> linkedListNode = this.mk_ResponseHandlers.First;
				while(linkedListNode != null)
				{
					if(linkedListNode.Value.Value != ak_ResponseHandler)
					{
						linkedListNode = linkedListNode.Next;
					}
					else
					{
						LinkedListNode<KeyValuePair<string, ResponseReceivedHandler>> node = linkedListNode;
						linkedListNode = linkedListNode.Next;
						this.mk_ResponseHandlers.Remove(node);
					}
				}
				return this.mk_ResponseHandlers.Count < count;
			}
		}

		/// <summary>
		/// Disposes the blackboard once and clears the reference, so a repeated call does nothing.
		/// </summary>
		public void Dispose()
		{
			if(this.mk_Blackboard == null)
			{
				return;
			}
			this.mk_Blackboard.Dispose();
			this.mk_Blackboard = null;
		}

		/// <summary>
		/// Returns null while TimeoutDateUtc lies in the future. Otherwise it stores a Timeout
		/// error under Response/id with the given expiration, so later reads find it as an ordinary
		/// stored response. Example: with a timeout of 10:00 and a current time of 10:05, the error
		/// is stored and returned.
		/// </summary>
		private k_Response HandleResponseTimeout(k_JobInfo ak_JobInfo, DateTime ak_JobInfoExpirationDateUtc)
		{
			if(ak_JobInfo.TimeoutDateUtc > DateTime.UtcNow)
			{
				return null;
			}
			k_Response lk_Response = new k_Response
			{
				Id = ak_JobInfo.Job.Id,
				Error = new k_Error
				{
					Data = null,
					Code = (int)e_ErrorCodes.Timeout,
					Message = "Operation timed out by Blackboard implementation."
				}
			};
			this.mk_Blackboard.Set(k_BlackboardPath.Combine("Response", ak_JobInfo.Job.Id), lk_Response, ak_JobInfoExpirationDateUtc);
			return lk_Response;
		}
	}
}
