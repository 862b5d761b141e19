/*
 * Represents one payment request whose status can leave Pending at most once, either by Cancel or
 * by Complete(data), logging the change and raising the matching event. A private lock serialises
 * those transitions, ClaimUsage and ToString. The amount, currency, name, data and wallet effect
 * are fixed at construction. ClaimUsage is a separate one-shot flag that does not depend on the
 * status. The owning payment supplies the default currency and the conversion used when
 * formatting.
 */
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Payment;
using System;
using System.Collections.Generic;
using System.Threading;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Modules.Payment
{
	public class Transaction : RPCLifeTimeAwareInstance, ITransaction, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
	{
		public TransactionEffectOnWallet EffectOnWallet
		{
			get
			{
				return this.effectOnWallet;
			}
		}

		public ICurrency Currency
		{
			get
			{
				return this.currency;
			}
		}

		public decimal Value
		{
			get
			{
				return this.value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public JToken Data
		{
			get
			{
				return this.data;
			}
		}

		public TransactionStatus Status
		{
			get
			{
				return this.status;
			}
			private set
			{
				this.status = value;
			}
		}

		public ICurrency DefaultCurrency
		{
			get
			{
				return this.payment.DefaultCurrency;
			}
		}

		public JToken CompletionData
		{
			get
			{
				return this.completionData;
			}
			private set
			{
				this.completionData = value;
			}
		}

		public event TransactionCancelledEventHandler Cancelled
		{
			add
			{
				TransactionCancelledEventHandler current = this.cancelledHandler;
				TransactionCancelledEventHandler expected;
				do
				{
					expected = current;
					TransactionCancelledEventHandler updated = (TransactionCancelledEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<TransactionCancelledEventHandler>(ref this.cancelledHandler, updated, expected);
				}
				while (current != expected);
			}
			remove
			{
				TransactionCancelledEventHandler current = this.cancelledHandler;
				TransactionCancelledEventHandler expected;
				do
				{
					expected = current;
					TransactionCancelledEventHandler updated = (TransactionCancelledEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<TransactionCancelledEventHandler>(ref this.cancelledHandler, updated, expected);
				}
				while (current != expected);
			}
		}

		public event TransactionCompletedEventHandler Completed
		{
			add
			{
				TransactionCompletedEventHandler current = this.completedHandler;
				TransactionCompletedEventHandler expected;
				do
				{
					expected = current;
					TransactionCompletedEventHandler updated = (TransactionCompletedEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<TransactionCompletedEventHandler>(ref this.completedHandler, updated, expected);
				}
				while (current != expected);
			}
			remove
			{
				TransactionCompletedEventHandler current = this.completedHandler;
				TransactionCompletedEventHandler expected;
				do
				{
					expected = current;
					TransactionCompletedEventHandler updated = (TransactionCompletedEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<TransactionCompletedEventHandler>(ref this.completedHandler, updated, expected);
				}
				while (current != expected);
			}
		}

		/// <summary>
		/// The log call formats this object through ToString, which reads the currency and, for a
		/// non-default currency, calls the payment's ConvertValue. Because of that, every field
		/// must be assigned before the log line.
		/// </summary>
		public Transaction(IPayment payment, ILogger logger, ICurrency currency, decimal value, string name, JToken data, TransactionEffectOnWallet effectOnWallet)
		{
			this.payment = payment;
			this.logger = logger;
			this.currency = currency;
			this.value = value;
			this.name = name;
			this.data = data;
			this.effectOnWallet = effectOnWallet;
			logger.Info(string.Format("Transaction created: {0}", this), null, LogType.Payment, null);
		}

		/// <summary>
		/// Does nothing unless the status is Pending, so cancelling twice or after completion
		/// raises no second event. Subscribers run inside this transaction's lock.
		/// </summary>
		public void Cancel()
		{
			lock (this.syncRoot)
			{
				if (this.Status != TransactionStatus.Pending)
				{
					return;
				}
				this.Status = TransactionStatus.Cancelled;
				this.logger.Info(string.Format("Transaction cancelled: {0}", this), null, LogType.Payment, null);
				TransactionCancelledEventHandler transactionCancelledEventHandler = this.cancelledHandler;
				if (transactionCancelledEventHandler != null)
				{
					transactionCancelledEventHandler(this);
				}
			}
		}

		/// <summary>
		/// Uses the same guard as Cancel: only the first transition out of Pending stores data and
		/// raises Completed. Later calls are ignored, even with different data.
		/// </summary>
		public void Complete(JToken data)
		{
			lock (this.syncRoot)
			{
				if (this.Status != TransactionStatus.Pending)
				{
					return;
				}
				this.Status = TransactionStatus.Completed;
				this.CompletionData = data;
				this.logger.Info(string.Format("Transaction completed: {0}", this), null, LogType.Payment, null);
				TransactionCompletedEventHandler transactionCompletedEventHandler = this.completedHandler;
				if (transactionCompletedEventHandler != null)
				{
					transactionCompletedEventHandler(this);
				}
			}
		}

		/// <summary>
		/// Returns true to exactly one caller and false to every later one, whatever the status.
		/// The lock keeps two threads from both getting true.
		/// </summary>
		public bool ClaimUsage()
		{
			bool result;
			lock (this.syncRoot)
			{
				if (this.usageClaimed)
				{
					result = false;
				}
				else
				{
					this.usageClaimed = true;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Value is shown scaled by 0.01, so a stored 1250 prints as 12.50. For a non-default
		/// currency, the amount is also converted through the payment and printed alongside the
		/// default currency.
		/// </summary>
		public override string ToString()
		{
			string result;
			lock (this.syncRoot)
			{
				if (this.Currency.IsDefault)
				{
					result = string.Format("Transaction '{0}' €{1}, in {2}, {3}", new object[]
					{
						this.Name,
						this.Value * 0.01m,
						this.Currency,
						this.EffectOnWallet
					});
				}
				else
				{
					result = string.Format("Transaction '{0}' €{1}, in {2}, {3} (€{4}, in {5})", new object[]
					{
						this.Name,
						this.Value * 0.01m,
						this.Currency,
						this.EffectOnWallet,
						this.payment.ConvertValue(this.Currency, this.Value, null) * 0.01m,
						this.DefaultCurrency
					});
				}
			}
			return result;
		}

		private readonly ILogger logger;

		private readonly IPayment payment;

		/// <summary>
		/// Set once by ClaimUsage and never cleared.
		/// </summary>
		private bool usageClaimed;

		private readonly TransactionEffectOnWallet effectOnWallet;

		private readonly ICurrency currency;

		private readonly decimal value;

		private readonly string name;

		private readonly JToken data;

		/// <summary>
		/// Not assigned in the constructor, so it starts at the enum's default value. Cancel and
		/// Complete are its only writers.
		/// </summary>
		private TransactionStatus status;

		private JToken completionData;

		private TransactionCancelledEventHandler cancelledHandler;

		private TransactionCompletedEventHandler completedHandler;

		private readonly object syncRoot = new object();
	}
}
