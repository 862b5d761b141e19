/*
 * Keeps a registry of currencies and transactions behind one lock, creates transactions, and
 * relays their completion and cancellation as its own events. It also converts amounts between
 * currencies through each currency's ratio to the default one. CreateTransaction subscribes to
 * each new transaction before raising TransactionCreated, so later Completed or Cancelled events
 * from that transaction reach this object's subscribers. The list getters return array snapshots,
 * so callers can enumerate them without holding the lock. Dispose disposes every registered
 * currency and every created transaction.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Payment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GarmeVan.Modules.Payment
{
	public class Payment : IPayment, IDisposable
	{
		public Payment(ILogger logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// The casts back to the concrete types hold because the lists are filled only by
		/// RegisterCurrency and CreateTransaction, which add Currency and Transaction instances.
		/// </summary>
		public void Dispose()
		{
			lock (this.syncRoot)
			{
				foreach (ICurrency currency in this.currencies)
				{
					((Currency)currency).Dispose();
				}
				foreach (ITransaction transaction in this.transactions)
				{
					((Transaction)transaction).Dispose();
				}
			}
		}

		public ICurrency[] Currencies
		{
			get
			{
				ICurrency[] result;
				lock (this.syncRoot)
				{
					result = this.currencies.ToArray();
				}
				return result;
			}
		}

		public ICurrency DefaultCurrency
		{
			get
			{
				ICurrency result;
				lock (this.syncRoot)
				{
					// Returns null when no default currency has been registered. RegisterCurrency
					// keeps there from ever being more than one.
					result = this.currencies.FirstOrDefault((ICurrency c) => c.IsDefault);
				}
				return result;
			}
		}

		public ITransaction[] Transactions
		{
			get
			{
				ITransaction[] result;
				lock (this.syncRoot)
				{
					result = this.transactions.ToArray();
				}
				return result;
			}
		}

		public ITransaction[] PendingTransactions
		{
			get
			{
				ITransaction[] result;
				lock (this.syncRoot)
				{
					result = (from t in this.transactions
						where t.Status == TransactionStatus.Pending
						select t).ToArray<ITransaction>();
				}
				return result;
			}
		}

		public event TransactionCreatedEventHandler TransactionCreated
		{
			add
			{
				// Lock-free subscription stores the combined delegate only if the field still
				// holds the value it was built from. If another thread changed the field in the
				// meantime, the loop retries with the newer value. Every event accessor here uses
				// the same pattern.
				TransactionCreatedEventHandler current = this.transactionCreatedHandler;
				TransactionCreatedEventHandler expected;
				do
				{
					expected = current;
					TransactionCreatedEventHandler updated = (TransactionCreatedEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<TransactionCreatedEventHandler>(ref this.transactionCreatedHandler, updated, expected);
				}
				while (current != expected);
			}
			remove
			{
				TransactionCreatedEventHandler current = this.transactionCreatedHandler;
				TransactionCreatedEventHandler expected;
				do
				{
					expected = current;
					TransactionCreatedEventHandler updated = (TransactionCreatedEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<TransactionCreatedEventHandler>(ref this.transactionCreatedHandler, updated, expected);
				}
				while (current != expected);
			}
		}

		public event TransactionCancelledEventHandler TransactionCancelled
		{
			add
			{
				TransactionCancelledEventHandler current = this.transactionCancelledHandler;
				TransactionCancelledEventHandler expected;
				do
				{
					expected = current;
					TransactionCancelledEventHandler updated = (TransactionCancelledEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<TransactionCancelledEventHandler>(ref this.transactionCancelledHandler, updated, expected);
				}
				while (current != expected);
			}
			remove
			{
				TransactionCancelledEventHandler current = this.transactionCancelledHandler;
				TransactionCancelledEventHandler expected;
				do
				{
					expected = current;
					TransactionCancelledEventHandler updated = (TransactionCancelledEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<TransactionCancelledEventHandler>(ref this.transactionCancelledHandler, updated, expected);
				}
				while (current != expected);
			}
		}

		public event TransactionCompletedEventHandler TransactionCompleted
		{
			add
			{
				TransactionCompletedEventHandler current = this.transactionCompletedHandler;
				TransactionCompletedEventHandler expected;
				do
				{
					expected = current;
					TransactionCompletedEventHandler updated = (TransactionCompletedEventHandler)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<TransactionCompletedEventHandler>(ref this.transactionCompletedHandler, updated, expected);
				}
				while (current != expected);
			}
			remove
			{
				TransactionCompletedEventHandler current = this.transactionCompletedHandler;
				TransactionCompletedEventHandler expected;
				do
				{
					expected = current;
					TransactionCompletedEventHandler updated = (TransactionCompletedEventHandler)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<TransactionCompletedEventHandler>(ref this.transactionCompletedHandler, updated, expected);
				}
				while (current != expected);
			}
		}

		public void CancelPendingTransactions()
		{
			// Monitor locks are reentrant, so reading Transactions, which takes syncRoot again,
			// works on this thread. Each Cancel raises that transaction's Cancelled and so
			// TransactionCancelled while this lock is still held.
			lock (this.syncRoot)
			{
				foreach (ITransaction transaction in from t in this.Transactions
					where t.Status == TransactionStatus.Pending
					select t)
				{
					transaction.Cancel();
				}
			}
		}

		/// <summary>
		/// Every transaction stays in the list for the life of this object, and none is removed
		/// when it completes or is cancelled.
		/// </summary>
		public ITransaction CreateTransaction(ICurrency currency, decimal value, string name, JToken data, TransactionEffectOnWallet effectOnWallet = TransactionEffectOnWallet.Secure)
		{
			object @lock = this.syncRoot;
			ITransaction result;
			lock (@lock)
			{
				Transaction transaction;
				transaction = new Transaction(this, this.logger, currency, value, name, data, effectOnWallet);
				this.transactions.Add(transaction);
				// Forwards the captured transaction rather than source. Both forwarders are
				// attached before TransactionCreated is raised, so a subscriber that completes or
				// cancels the new transaction inside its handler still triggers the matching event
				// here.
				transaction.Completed += delegate(ITransaction source)
				{
					TransactionCompletedEventHandler transactionCompletedEventHandler = this.transactionCompletedHandler;
					if (transactionCompletedEventHandler != null)
					{
						transactionCompletedEventHandler(transaction);
					}
				};
				transaction.Cancelled += delegate(ITransaction source)
				{
					TransactionCancelledEventHandler transactionCancelledEventHandler = this.transactionCancelledHandler;
					if (transactionCancelledEventHandler != null)
					{
						transactionCancelledEventHandler(transaction);
					}
				};
				// Handlers run while syncRoot is held, so other threads calling into this object
				// wait until they return.
				TransactionCreatedEventHandler transactionCreatedEventHandler = this.transactionCreatedHandler;
				if (transactionCreatedEventHandler != null)
				{
					transactionCreatedEventHandler(transaction);
				}
				result = transaction;
			}
			return result;
		}

		public ICurrency RegisterCurrency(string name, string symbol, decimal conversionRatioToDefault, bool isDefault)
		{
			ICurrency result;
			lock (this.syncRoot)
			{
				// DefaultCurrency takes the same lock again, which is allowed on this thread. A
				// second default is rejected so that DefaultCurrency has only one candidate.
				if (isDefault && this.DefaultCurrency != null)
				{
					throw new InvalidOperationException("Cannot register a default currency when one has already been registered");
				}
				Currency currency = new Currency(name, symbol, conversionRatioToDefault, isDefault);
				this.currencies.Add(currency);
				result = currency;
			}
			return result;
		}

		public void RemoveCurrency(ICurrency currency)
		{
			lock (this.syncRoot)
			{
				// A currency not in the list, including one already removed, is neither removed
				// nor disposed, so a repeated call does nothing.
				if (!this.currencies.Remove(currency))
				{
					return;
				}
				((IDisposable)currency).Dispose();
			}
		}

		/// <summary>
		/// Null for either side stands for the default currency. Runs without the lock and reads
		/// the ratios of the given currencies directly.
		/// </summary>
		public decimal ConvertValue(ICurrency from, decimal value, ICurrency to)
		{
			if (from == null)
			{
				from = this.DefaultCurrency;
			}
			if (to == null)
			{
				to = this.DefaultCurrency;
			}
			if (from == to)
			{
				return value;
			}
			// Equal ratios mean equal amounts, so the value passes through unchanged.
			if (from.ConversionRatioToDefaultCurrency == to.ConversionRatioToDefaultCurrency)
			{
				return value;
			}
			// The default currency's own ratio is never used: an amount is brought into the
			// default currency by multiplying and out of it by dividing. For example, 100 in a
			// currency of ratio 2 becomes 200 in the default, and 200 divided by a target ratio of
			// 4 gives 50.
			decimal d = from.IsDefault ? value : (from.ConversionRatioToDefaultCurrency * value);
			if (!to.IsDefault)
			{
				return d / to.ConversionRatioToDefaultCurrency;
			}
			return d;
		}

		private readonly ILogger logger;

		/// <summary>
		/// Backing delegates for the three public events are swapped atomically by the accessors.
		/// Each is read once into a local before invocation, so a concurrent unsubscribe cannot
		/// null it between the check and the call.
		/// </summary>
		private TransactionCreatedEventHandler transactionCreatedHandler;

		private TransactionCancelledEventHandler transactionCancelledHandler;

		private TransactionCompletedEventHandler transactionCompletedHandler;

		private readonly List<ICurrency> currencies = new List<ICurrency>();

		/// <summary>
		/// Guards both lists. The event accessors do not take it and rely on compare-exchange
		/// instead.
		/// </summary>
		private readonly object syncRoot = new object();

		private readonly List<ITransaction> transactions = new List<ITransaction>();
	}
}
