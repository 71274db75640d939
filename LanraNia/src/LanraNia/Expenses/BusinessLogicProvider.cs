/*
 * Runs every storage request from the UI on one background worker thread and hands the results
 * back to the UI thread. Each public method wraps the caller's callback in a CallbackWrapper tied
 * to the main form, then packs the arguments and that wrapper into a WorkingItem. The item goes
 * onto a first-in, first-out queue that is shared, under a lock, with the worker loop. The worker
 * takes items in order and calls DoJob, which calls the matching MainFileStorage method with the
 * wrapper's result method; when storage reports back, the wrapper stores the values and uses
 * Invoke to run the real callback on the form's thread. Start must run first to create the worker
 * and queue the initial load, and Stop queues an optional save followed by a null item that ends
 * the loop. A few tag and transaction calls skip the queue while MainFileStorage reports that
 * loading is incomplete.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses
{
	/// <summary>
	/// Implements the provider and both storage interfaces with the same queue, so every request,
	/// whichever interface it arrives through, runs on one worker in one shared order.
	/// </summary>
	internal sealed class BusinessLogicProvider : IBusinessLogicProvider, ITagStorage, ITransactionStorage
	{
		/// <summary>
		/// Supplies the folder and file name for load and save and the settings returned by Config,
		/// and it is saved after the main storage on shutdown.
		/// </summary>
		private ConfigStorage m_configStorage;
		
		// since most of our GUI calls would be made from a different thread - we should
		// be able to return results to GUI - this is the way to do that
		private MainForm m_form;
		
		/// <summary>
		/// Shared by every working item. Only the worker thread calls it through the queue, so
		/// queued storage calls run one at a time in queue order; the direct load-time calls below
		/// are the exception and run on the caller's thread.
		/// </summary>
		private MainFileStorage m_mainStorage;
		
		/// <summary>
		/// Created by Start and loops in ProcessWorkingItem until it dequeues the null item queued
		/// by Stop. The thread is created without setting IsBackground, so it is a foreground
		/// thread and the process keeps running until that loop ends.
		/// </summary>
		private Thread m_worker;
		
		/// <summary>
		/// Guards m_queue only. DoJob runs outside this lock, so callers can keep queueing while a
		/// job is running.
		/// </summary>
		private readonly object lockpad = new object();
		/// <summary>
		/// Non-generic queue of WorkingItem objects in arrival order. It accepts a null entry, and
		/// that entry is used as the stop marker.
		/// </summary>
		private Queue m_queue = new Queue();
		/// <summary>
		/// Starts unsignaled and resets itself: one Set releases one WaitOne. A Set made while the
		/// worker is busy stays pending, so the next WaitOne returns at once and the loop checks
		/// the queue again, and no queued request is left waiting.
		/// </summary>
		private AutoResetEvent m_signal = new AutoResetEvent(false);

		/// <summary>
		/// Only stores the collaborators; no thread exists until Start is called.
		/// </summary>
		public BusinessLogicProvider(ConfigStorage _config, MainForm _form, MainFileStorage _storage)
		{
			this.m_configStorage = _config;
			this.m_mainStorage = _storage;
			this.m_form = _form;
		}

		/// <summary>
		/// The worker is started before the load is queued, so the load runs as soon as the thread
		/// reaches the queue. Items queued by other methods before Start are kept, but they run
		/// ahead of the load because the queue is strictly first in, first out.
		/// </summary>
		public void Start()
		{
			m_worker = new Thread(new ThreadStart(ProcessWorkingItem));
			m_worker.Start();
			
			// The load is an ordinary queue item, so any request queued after it, for example
			// GetAccounts right after startup, waits until the file has been read and scheduled
			// transactions have been inserted.
			EnqueueWorkingItem(new WorkingItemLoad(m_mainStorage, m_configStorage));
		}
		
		/// <summary>
		/// Adds the item under the lock, then signals outside it. Both timings with the worker are
		/// covered: if the worker checks after the add it finds the item, and if it found the queue
		/// empty just before, the Set releases or pre-arms its WaitOne.
		/// </summary>
		private void EnqueueWorkingItem(WorkingItem _job)
		{
			lock (lockpad)
			{
				m_queue.Enqueue(_job);
			}
			// if we stuck in the waiting section because there's no
			// stuff in the queue - release it!
			m_signal.Set();
		}
		
		/// <summary>
		/// Each pass either takes one item under the lock and runs it outside the lock, or waits
		/// when the queue is empty. An empty queue and a dequeued null both leave item null, but
		/// only the dequeued null reaches the break, because the break sits inside the Count check.
		/// Leaving the lock block through break still releases the lock.
		/// </summary>
		private void ProcessWorkingItem()
		{
			while (true)
			{
				WorkingItem item = null;
				
				lock (lockpad)
				{
					if (m_queue.Count > 0)
					{
						// The as cast keeps the stop marker as null. Items queued after the marker
						// stay in the queue and never run.
						item = m_queue.Dequeue() as WorkingItem;
						
						// this would signal the end of processig
						if (item == null)
						{
							break;
						}
					}
				}
				
				if (item != null)
				{
					// Runs on this worker thread, and so does any wrapper that storage calls. The
					// wrapper then blocks on Invoke until the UI thread has handled the result, so
					// the next item starts only after that.
					item.DoJob();
				}
				else
				{
					// Reached only when the queue was empty. It returns on the next Set, or at
					// once if a Set is already pending.
					m_signal.WaitOne();
				}
			}
		}
		
		/// <summary>
		/// With _empty false, the queue receives the save and then the stop marker, so the save
		/// runs after every request already queued and before the worker exits. With _empty true
		/// only the marker is queued and nothing is written. The method returns without waiting for
		/// the worker.
		/// </summary>
		public void Stop(bool _empty)
		{
			// if canceling - don't save
			if (!_empty)
			{
				EnqueueWorkingItem(new WorkingItemSave(m_mainStorage, m_configStorage));
			}
				
			// The null item is the shutdown marker that ProcessWorkingItem breaks on.
			EnqueueWorkingItem(null);
		}

		/// <summary>
		/// Read directly on the caller's thread instead of through the queue.
		/// </summary>
		public GeneralConfig Config
		{
			get 
			{
				return m_configStorage.GeneralConfig;
			}
		}

		#region Transaction storage

		/// <summary>
		/// Pattern shared by the queued methods: storage receives the wrapper's
		/// GetTransactionsResult as its delegate and calls it on the worker thread, and the wrapper
		/// then calls _callback on the form's thread.
		/// </summary>
		public void GetTransactions(ITransactionFilter _filter, GetTransactionsResult _callback)
		{
			GetTransactionsCallback wrapper = new GetTransactionsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetTransactionsWorkingItem(m_mainStorage, _filter, new GetTransactionsResult(wrapper.GetTransactionsResult)));
		}

		/// <summary>
		/// While MainFileStorage reports LoadCompleted false but TagsLoaded true, the transaction
		/// is created right away on the caller's thread, because the queue may still be busy with
		/// the load. If tags are not loaded either, the method returns and _callback is never
		/// called. After LoadCompleted becomes true, the request is queued like the others.
		/// </summary>
		public void CreateTransaction(GetTransactionsResult _callback)
		{
			if (!MainFileStorage.LoadCompleted)
			{
				if (MainFileStorage.TagsLoaded)
				{
					// Passes the caller's own delegate, not a wrapper, so no Invoke marshaling
					// takes place on this path.
					m_mainStorage.CreateTransactionImmediately(_callback);
				}
				return;
			}

			GetTransactionsCallback wrapper = new GetTransactionsCallback(_callback, m_form);
			EnqueueWorkingItem(new CreateTransactionWorkingItem(m_mainStorage, new GetTransactionsResult(wrapper.GetTransactionsResult)));
		}

		/// <summary>
		/// The parent entry is held by reference in the working item until the job runs.
		/// </summary>
		public void CreateSplit(TransactionEntry _parent, GetTransactionsResult _callback)
		{
			GetTransactionsCallback wrapper = new GetTransactionsCallback(_callback, m_form);
			EnqueueWorkingItem(new CreateSplitWorkingItem(m_mainStorage, _parent, new GetTransactionsResult(wrapper.GetTransactionsResult)));
		}

		public void EditTransaction(TransactionEntry _entry, GetTransactionsResult _callback)
		{
			GetTransactionsCallback wrapper = new GetTransactionsCallback(_callback, m_form);
			EnqueueWorkingItem(new EditTransactionWorkingItem(m_mainStorage, _entry, new GetTransactionsResult(wrapper.GetTransactionsResult)));
		}

		/// <summary>
		/// Save and remove requests use OperationCallback, which passes on the string and object
		/// that storage reports.
		/// </summary>
		public void SaveTransaction(TransactionEntry _entry, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SaveTransactionWorkingItem(m_mainStorage, _entry, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// Runs after every request queued before it, so earlier reads see the entry before it is
		/// removed.
		/// </summary>
		public void RemoveTransaction(TransactionEntry _entry, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new RemoveTransactionWorkingItem(m_mainStorage, _entry, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// Filters, budgets and budget reports all come back as an ArrayList through
		/// GetListCallback.
		/// </summary>
		public void GetFilters(GetListResult _callback)
		{
			GetListCallback wrapper = new GetListCallback(_callback, m_form);
			EnqueueWorkingItem(new GetFiltersWorkingItem(m_mainStorage, new GetListResult(wrapper.GetListResult)));
		}

		public void SaveFilter(TransactionListFilter _entry, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SaveFilterWorkingItem(m_mainStorage, _entry, new OperationResult(wrapper.OperationResult)));
		}

		public void RemoveFilter(TransactionListFilter _entry, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new RemoveFilterWorkingItem(m_mainStorage, _entry, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// Has its own wrapper because this result carries three values: a string, the transaction
		/// and an ApplyRateResult.
		/// </summary>
		public void ApplyCurrencyRatesToTransaction(TransactionEntry _entry, TransactionApplyRatesResult _callback)
		{
			TransactionRatesCallback wrapper = new TransactionRatesCallback(_callback, m_form);
			EnqueueWorkingItem(new ApplyCurrencyRatesToTransactionWorkingItem(m_mainStorage, _entry, new TransactionApplyRatesResult(wrapper.TransactionRatesResult)));
		}

		/// <summary>
		/// This is the only method here that checks for a null callback. A null _callback is passed
		/// on as a null delegate instead of being wrapped, which matches the load job calling
		/// InsertScheduledTransactions with null.
		/// </summary>
		public void InsertScheduledTransactions(GetTransactionsResult _callback)
		{
			GetTransactionsResult wrapped = null;
			if (_callback != null)
			{
				wrapped = new GetTransactionsResult(new GetTransactionsCallback(_callback, m_form).GetTransactionsResult);
			}
			EnqueueWorkingItem(new InsertScheduledTransactionsWorkingItem(m_mainStorage, wrapped));
		}

		public void GetBudgets(GetListResult _callback)
		{
			GetListCallback wrapper = new GetListCallback(_callback, m_form);
			EnqueueWorkingItem(new GetBudgetsWorkingItem(m_mainStorage, new GetListResult(wrapper.GetListResult)));
		}

		public void SaveBudget(Budget _entry, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SaveBudgetWorkingItem(m_mainStorage, _entry, new OperationResult(wrapper.OperationResult)));
		}

		public void RemoveBudget(Budget _entry, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new RemoveBudgetWorkingItem(m_mainStorage, _entry, new OperationResult(wrapper.OperationResult)));
		}

		public void GetBudgetReport(Budget _entry, GetListResult _callback)
		{
			GetListCallback wrapper = new GetListCallback(_callback, m_form);
			EnqueueWorkingItem(new BudgetReportWorkingItem(m_mainStorage, _entry, new GetListResult(wrapper.GetListResult)));
		}

		/// <summary>
		/// The report comes back through GetReportCallback as a Report.
		/// </summary>
		public void CalculateReport(Report _report, GetReportResult _callback)
		{
			GetReportCallback wrapper = new GetReportCallback(_callback, m_form);
			EnqueueWorkingItem(new GetReportWorkingItem(m_mainStorage, _report, new GetReportResult(wrapper.GetReportResult)));
		}

		#endregion

		#region Tag storage

		public void GetRootTags(GetTagsResult _callback)
		{
			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetRootTagsWorkingItem(m_mainStorage, new GetTagsResult(wrapper.GetTagsResult)));
		}

		/// <summary>
		/// The test differs from CreateTransaction and GetAllTags. The direct path is taken only
		/// when loading is incomplete and tags are loaded. In every other case the request is
		/// queued, including when tags are not loaded yet; such a request then waits behind the
		/// load item instead of being dropped, provided Start has already queued that load.
		/// </summary>
		public void GetRootTag(TagCategory _category, GetTagsResult _callback)
		{
			if (!MainFileStorage.LoadCompleted && MainFileStorage.TagsLoaded)
			{
				// Runs on the caller's thread with the unwrapped callback.
				m_mainStorage.GetRootTag(_category, _callback);
				return;
			}

			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetRootTagWorkingItem(m_mainStorage, _category, new GetTagsResult(wrapper.GetTagsResult)));
		}

		/// <summary>
		/// The two GetTags overloads use separate working items: this one is keyed by an ITag and
		/// the next by a TagCategory.
		/// </summary>
		public void GetTags(ITag _parent, GetTagsResult _callback)
		{
			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetTagsWorkingItem(m_mainStorage, _parent, new GetTagsResult(wrapper.GetTagsResult)));
		}

		public void GetTags(TagCategory _category, GetTagsResult _callback)
		{
			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetTagsCategoryWorkingItem(m_mainStorage, _category, new GetTagsResult(wrapper.GetTagsResult)));
		}

		/// <summary>
		/// The new tag is reported through the tags callback as a TagCollection.
		/// </summary>
		public void CreateTag(GetTagsResult _callback)
		{
			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new CreateTagWorkingItem(m_mainStorage, new GetTagsResult(wrapper.GetTagsResult)));
		}

		public void EditTag(ITag _tag, GetTagsResult _callback)
		{
			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new EditTagWorkingItem(m_mainStorage, _tag, new GetTagsResult(wrapper.GetTagsResult)));
		}

		/// <summary>
		/// The tag and the parent are passed to storage in that order, and the result goes through
		/// OperationCallback.
		/// </summary>
		public void SaveTag(ITag _tag, ITag _parent, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SaveTagWorkingItem(m_mainStorage, _tag, _parent, new OperationResult(wrapper.OperationResult)));
		}

		public void RemoveTag(ITag _tag, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new RemoveTagWorkingItem(m_mainStorage, _tag, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// Follows the same load-time rule as CreateTransaction: a direct call when tags are
		/// loaded, nothing and no callback when they are not, and a queued call once LoadCompleted
		/// is true.
		/// </summary>
		public void GetAllTags(TagCategory _category, GetTagsResult _callback)
		{
			if (!MainFileStorage.LoadCompleted)
			{
				if (MainFileStorage.TagsLoaded)
				{
					m_mainStorage.GetAllTags(_category, _callback);
				}
				return;
			}

			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetAllTagsWorkingItem(m_mainStorage, _category, new GetTagsResult(wrapper.GetTagsResult)));
		}

		/// <summary>
		/// Array overload with the same load-time rule. The array is held by reference until the
		/// job runs, so storage sees any change the caller makes to it before then.
		/// </summary>
		public void GetAllTags(TagCategory[] _category, GetTagsResult _callback)
		{
			if (!MainFileStorage.LoadCompleted)
			{
				if (MainFileStorage.TagsLoaded)
				{
					m_mainStorage.GetAllTags(_category, _callback);
				}
				return;
			}

			GetTagsCallback wrapper = new GetTagsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetAllTagsArrayWorkingItem(m_mainStorage, _category, new GetTagsResult(wrapper.GetTagsResult)));
		}

		/// <summary>
		/// Accounts come back as a TagCollection plus a CurrencySum through GetAccountsCallback.
		/// </summary>
		public void GetAccounts(GetAccountsResult _callback)
		{
			GetAccountsCallback wrapper = new GetAccountsCallback(_callback, m_form);
			EnqueueWorkingItem(new GetAccountsWorkingItem(m_mainStorage, new GetAccountsResult(wrapper.GetAccountsResult)));
		}

		public void GetCurrencies(GetCurrenciesResult _callback)
		{
			GetCurrenciesCallback wrapper = new GetCurrenciesCallback(_callback, m_form);
			EnqueueWorkingItem(new GetCurrenciesWorkingItem(m_mainStorage, new GetCurrenciesResult(wrapper.GetCurrenciesResult)));
		}

		public void CreateCurrency(GetCurrenciesResult _callback)
		{
			GetCurrenciesCallback wrapper = new GetCurrenciesCallback(_callback, m_form);
			EnqueueWorkingItem(new CreateCurrencyWorkingItem(m_mainStorage, new GetCurrenciesResult(wrapper.GetCurrenciesResult)));
		}

		public void EditCurrency(Currency _currency, GetCurrenciesResult _callback)
		{
			GetCurrenciesCallback wrapper = new GetCurrenciesCallback(_callback, m_form);
			EnqueueWorkingItem(new EditCurrencyWorkingItem(m_mainStorage, _currency, new GetCurrenciesResult(wrapper.GetCurrenciesResult)));
		}

		/// <summary>
		/// The _home flag is passed unchanged to the storage SaveCurrency call.
		/// </summary>
		public void SaveCurrency(Currency _currency, bool _home, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SaveCurrencyWorkingItem(m_mainStorage, _currency, _home, new OperationResult(wrapper.OperationResult)));
		}

		public void SetHomeCurrency(Currency _currency, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SetHomeCurrencyWorkingItem(m_mainStorage, _currency, new OperationResult(wrapper.OperationResult)));
		}

		public void RemoveCurrency(Currency _currency, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new RemoveCurrencyWorkingItem(m_mainStorage, _currency, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// Rates come back as a CurrencyRateCollection through GetRatesCallback.
		/// </summary>
		public void GetRates(GetRatesResult _callback)
		{
			GetRatesCallback wrapper = new GetRatesCallback(_callback, m_form);
			EnqueueWorkingItem(new GetRatesWorkingItem(m_mainStorage, new GetRatesResult(wrapper.GetRatesResult)));
		}

		public void CreateRate(GetRatesResult _callback)
		{
			GetRatesCallback wrapper = new GetRatesCallback(_callback, m_form);
			EnqueueWorkingItem(new CreateRateWorkingItem(m_mainStorage, new GetRatesResult(wrapper.GetRatesResult)));
		}

		public void EditRate(CurrencyRate _rate, GetRatesResult _callback)
		{
			GetRatesCallback wrapper = new GetRatesCallback(_callback, m_form);
			EnqueueWorkingItem(new EditRateWorkingItem(m_mainStorage, _rate, new GetRatesResult(wrapper.GetRatesResult)));
		}

		public void SaveRate(CurrencyRate _rate, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SaveRateWorkingItem(m_mainStorage, _rate, new OperationResult(wrapper.OperationResult)));
		}

		public void RemoveRate(CurrencyRate _rate, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new RemoveRateWorkingItem(m_mainStorage, _rate, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// The decimal sum is copied into the working item when this method is called, so later
		/// changes by the caller do not affect it.
		/// </summary>
		public void SetBeginningBalance(ITag _account, decimal _sum, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SetBalanceWorkingItem(m_mainStorage, _account, _sum, new OperationResult(wrapper.OperationResult)));
		}

		public void SetDefaultAccount(ITag _account, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new SetDefaultWorkingItem(m_mainStorage, _account, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// The path and filter are stored now and used when the job runs, after every earlier
		/// queued request.
		/// </summary>
		public void ExportToCSV(string _path, ITransactionFilter _filter, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new ExportCSVWorkingItem(m_mainStorage, _path, _filter, new OperationResult(wrapper.OperationResult)));
		}

		/// <summary>
		/// Runs in queue order, so requests queued before it see the data before the purge and
		/// requests queued after it see the result.
		/// </summary>
		public void Purge(ITransactionFilter _filter, OperationResult _callback)
		{
			OperationCallback wrapper = new OperationCallback(_callback, m_form);
			EnqueueWorkingItem(new PurgeWorkingItem(m_mainStorage, _filter, new OperationResult(wrapper.OperationResult)));
		}

		#endregion

		#region Working Item

		/// <summary>
		/// Base of the queue entries. It holds the shared storage; each request subclass keeps its
		/// arguments and callback from the moment it is queued, and its DoJob makes one storage
		/// call. The load and save items also touch the configuration.
		/// </summary>
		private abstract class WorkingItem
		{
			protected MainFileStorage m_mainStorage;

			/// <summary>
			/// Called on the worker thread, outside the queue lock.
			/// </summary>
			public abstract void DoJob();

			protected WorkingItem(MainFileStorage _storage)
			{
				this.m_mainStorage = _storage;
			}
		}

		#region System and config
		
		/// <summary>
		/// Startup job queued by Start.
		/// </summary>
		private class WorkingItemLoad : WorkingItem
		{
			private ConfigStorage m_configStorage;
			
			public WorkingItemLoad(MainFileStorage _storage, ConfigStorage _configStor) : base(_storage)
			{
				this.m_configStorage = _configStor;
			}

			public override void DoJob()
			{
				// The folder and file name are read from the general configuration at the moment
				// the job runs.
				m_mainStorage.Load(
					m_configStorage.GeneralConfig.StorageFilesFolder, m_configStorage.GeneralConfig.MainFileName);
				    
				// Counted only after Load has returned.
				m_configStorage.GeneralConfig.IncLaunchedCounter();

				// Runs after Load on the data just read. With a null callback, no result is sent
				// to the UI.
				m_mainStorage.InsertScheduledTransactions(null);

				// Static flag on ScrollList, cleared from the worker thread once the load job has
				// finished.
				ScrollList.DisplayLoadingMessage = false;
			}
		}

		/// <summary>
		/// Shutdown job queued by Stop unless _empty is true.
		/// </summary>
		private class WorkingItemSave : WorkingItem
		{
			private ConfigStorage m_configStorage;
			
			public WorkingItemSave(MainFileStorage _storage, ConfigStorage _configStor) : base(_storage)
			{
				this.m_configStorage = _configStor;
			}

			public override void DoJob()
			{
				// The main data is written before the configuration is saved.
				m_mainStorage.Save(
					m_configStorage.GeneralConfig.StorageFilesFolder, m_configStorage.GeneralConfig.MainFileName);

				m_configStorage.SaveConfig();	
			}
		}

		#endregion
		
		#region Acounts

		/// <summary>
		/// Passes the wrapped accounts delegate straight to storage.
		/// </summary>
		private class GetAccountsWorkingItem : WorkingItem
		{
			private GetAccountsResult m_callback;

			public GetAccountsWorkingItem(MainFileStorage _storage, GetAccountsResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetAccounts(m_callback);
			}
		}

		#endregion

		#region Tags

		/// <summary>
		/// Queued by GetRootTags and carries no argument besides the callback.
		/// </summary>
		private class GetRootTagsWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			
			public GetRootTagsWorkingItem(MainFileStorage _storage, GetTagsResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetRootTags(m_callback);              
			}
		}

		/// <summary>
		/// Queued form of GetRootTag, used whenever the direct load-time path does not apply.
		/// </summary>
		private class GetRootTagWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			private TagCategory m_param1;
			
			public GetRootTagWorkingItem(MainFileStorage _storage, TagCategory _param1, GetTagsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetRootTag(m_param1, m_callback);              
			}
		}
		
		/// <summary>
		/// ITag overload of GetTags, queued with the tag given by the caller.
		/// </summary>
		private class GetTagsWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			private ITag m_param1;
			
			public GetTagsWorkingItem(MainFileStorage _storage, ITag _param1, GetTagsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetTags(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// TagCategory overload of GetTags. It is a separate class because the two overloads take
		/// different argument types.
		/// </summary>
		private class GetTagsCategoryWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			private TagCategory m_param1;
			
			public GetTagsCategoryWorkingItem(MainFileStorage _storage, TagCategory _param1, GetTagsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetTags(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Has no arguments; storage reports the new tag through the wrapped tags delegate.
		/// </summary>
		private class CreateTagWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			
			public CreateTagWorkingItem(MainFileStorage _storage, GetTagsResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.CreateTag(m_callback);
			}
		}

		/// <summary>
		/// Queued by EditTag; storage reports the tag to edit through the tags delegate.
		/// </summary>
		private class EditTagWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			private ITag m_param1;
			
			public EditTagWorkingItem(MainFileStorage _storage, ITag _param1, GetTagsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.EditTag(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// m_param1 is the tag and m_param2 the parent, passed to SaveTag in that order.
		/// </summary>
		private class SaveTagWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private ITag m_param1;
			private ITag m_param2;
			
			public SaveTagWorkingItem(MainFileStorage _storage, ITag _param1, ITag _param2, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SaveTag(m_param1, m_param2, m_callback);               
			}
		}

		/// <summary>
		/// Queued by RemoveTag; the result goes through OperationCallback.
		/// </summary>
		private class RemoveTagWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private ITag m_param1;

			public RemoveTagWorkingItem(MainFileStorage _storage, ITag _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.RemoveTag(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued form of GetAllTags for one category, reached only after LoadCompleted is true.
		/// </summary>
		private class GetAllTagsWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			private TagCategory m_param1;
			
			public GetAllTagsWorkingItem(MainFileStorage _storage, TagCategory _param1, GetTagsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetAllTags(m_param1, m_callback);              
			}
		}
		
		/// <summary>
		/// Queued form of the array overload, also reached only after LoadCompleted is true.
		/// </summary>
		private class GetAllTagsArrayWorkingItem : WorkingItem
		{
			private GetTagsResult m_callback;
			private TagCategory[] m_param1;
			
			public GetAllTagsArrayWorkingItem(MainFileStorage _storage, TagCategory[] _param1, GetTagsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetAllTags(m_param1, m_callback);              
			}
		}
		
		#endregion

		#region Curencies
		
		/// <summary>
		/// Queued by GetCurrencies; the result is a CurrencyCollection.
		/// </summary>
		private class GetCurrenciesWorkingItem : WorkingItem
		{
			private GetCurrenciesResult m_callback;
			
			public GetCurrenciesWorkingItem(MainFileStorage _storage, GetCurrenciesResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetCurrencies(m_callback);
			}
		}

		/// <summary>
		/// Queued by CreateCurrency; it has no argument besides the callback.
		/// </summary>
		private class CreateCurrencyWorkingItem : WorkingItem
		{
			private GetCurrenciesResult m_callback;
			
			public CreateCurrencyWorkingItem(MainFileStorage _storage, GetCurrenciesResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.CreateCurrency(m_callback);
			}
		}

		/// <summary>
		/// Queued by EditCurrency with the currency given by the caller.
		/// </summary>
		private class EditCurrencyWorkingItem : WorkingItem
		{
			private GetCurrenciesResult m_callback;
			private Currency m_param1;
			
			public EditCurrencyWorkingItem(MainFileStorage _storage, Currency _param1, GetCurrenciesResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.EditCurrency(m_param1, m_callback);
			}
		}
		
		/// <summary>
		/// m_param2 carries the _home flag from SaveCurrency.
		/// </summary>
		private class SaveCurrencyWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private Currency m_param1;
			private bool m_param2;
			
			public SaveCurrencyWorkingItem(MainFileStorage _storage, Currency _param1, bool _param2, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;
				
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SaveCurrency(m_param1, m_param2, m_callback);              
			}
		}

		/// <summary>
		/// Queued by SetHomeCurrency; it runs in queue order relative to currency saves and
		/// removals.
		/// </summary>
		private class SetHomeCurrencyWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private Currency m_param1;
			
			public SetHomeCurrencyWorkingItem(MainFileStorage _storage, Currency _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SetHomeCurrency(m_param1, m_callback);
			}
		}

		/// <summary>
		/// Queued by RemoveCurrency; the result goes through OperationCallback.
		/// </summary>
		private class RemoveCurrencyWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private Currency m_param1;
			
			public RemoveCurrencyWorkingItem(MainFileStorage _storage, Currency _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.RemoveCurrency(m_param1, m_callback);
			}
		}
		
		#endregion 

		#region Rates
		
		/// <summary>
		/// Queued by GetRates; it has no argument besides the callback.
		/// </summary>
		private class GetRatesWorkingItem : WorkingItem
		{
			private GetRatesResult m_callback;
			
			public GetRatesWorkingItem(MainFileStorage _storage, GetRatesResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetRates(m_callback);
			}
		}

		/// <summary>
		/// Queued by CreateRate; storage reports the new rate through the wrapped rates delegate.
		/// </summary>
		private class CreateRateWorkingItem : WorkingItem
		{
			private GetRatesResult m_callback;
			
			public CreateRateWorkingItem(MainFileStorage _storage, GetRatesResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.CreateRate(m_callback);
			}
		}

		/// <summary>
		/// Queued by EditRate with the rate given by the caller.
		/// </summary>
		private class EditRateWorkingItem : WorkingItem
		{
			private GetRatesResult m_callback;
			private CurrencyRate m_param1;
			
			public EditRateWorkingItem(MainFileStorage _storage, CurrencyRate _param1, GetRatesResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.EditRate(m_param1, m_callback);
			}
		}
		
		/// <summary>
		/// Queued by SaveRate; the result goes through OperationCallback.
		/// </summary>
		private class SaveRateWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private CurrencyRate m_param1;
			
			public SaveRateWorkingItem(MainFileStorage _storage, CurrencyRate _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SaveRate(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued by RemoveRate; the result goes through OperationCallback.
		/// </summary>
		private class RemoveRateWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private CurrencyRate m_param1;

			public RemoveRateWorkingItem(MainFileStorage _storage, CurrencyRate _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.RemoveRate(m_param1, m_callback);
			}
		}
		
		#endregion
		
		#region Transactions
		
		/// <summary>
		/// Queued by GetTransactions; the filter is applied by storage when the job runs.
		/// </summary>
		private class GetTransactionsWorkingItem : WorkingItem
		{
			private GetTransactionsResult m_callback;
			private ITransactionFilter m_param1;
			
			public GetTransactionsWorkingItem(MainFileStorage _storage, ITransactionFilter _param1, GetTransactionsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetTransactions(m_param1, m_callback);              
			}
		}
		
		/// <summary>
		/// Queued form of CreateTransaction, used only once LoadCompleted is true.
		/// </summary>
		private class CreateTransactionWorkingItem : WorkingItem
		{
			private GetTransactionsResult m_callback;

			public CreateTransactionWorkingItem(MainFileStorage _storage, GetTransactionsResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.CreateTransaction(m_callback);
			}
		}
		
		/// <summary>
		/// m_param1 is the parent entry passed to CreateSplit.
		/// </summary>
		private class CreateSplitWorkingItem : WorkingItem
		{
			private GetTransactionsResult m_callback;
			private TransactionEntry m_param1;
			
			public CreateSplitWorkingItem(MainFileStorage _storage, TransactionEntry _param1, GetTransactionsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.CreateSplit(m_param1, m_callback);
			}
		}
		
		/// <summary>
		/// Queued by EditTransaction; the result comes back as transactions plus a CurrencySum.
		/// </summary>
		private class EditTransactionWorkingItem : WorkingItem
		{
			private GetTransactionsResult m_callback;
			private TransactionEntry m_param1;
			
			public EditTransactionWorkingItem(MainFileStorage _storage, TransactionEntry _param1, GetTransactionsResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.EditTransaction(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued by SaveTransaction; the result goes through OperationCallback.
		/// </summary>
		private class SaveTransactionWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private TransactionEntry m_param1;
			
			public SaveTransactionWorkingItem(MainFileStorage _storage, TransactionEntry _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SaveTransaction(m_param1, m_callback);
			}
		}

		/// <summary>
		/// Queued by RemoveTransaction; the result goes through OperationCallback.
		/// </summary>
		private class RemoveTransactionWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private TransactionEntry m_param1;

			public RemoveTransactionWorkingItem(MainFileStorage _storage, TransactionEntry _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.RemoveTransaction(m_param1, m_callback);              
			}
		}

		#endregion

		#region Transaction lists

		/// <summary>
		/// Queued by SaveFilter with the TransactionListFilter given by the caller.
		/// </summary>
		private class SaveFilterWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private TransactionListFilter m_param1;
			
			public SaveFilterWorkingItem(MainFileStorage _storage, TransactionListFilter _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SaveFilter(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued by RemoveFilter; the result goes through OperationCallback.
		/// </summary>
		private class RemoveFilterWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private TransactionListFilter m_param1;

			public RemoveFilterWorkingItem(MainFileStorage _storage, TransactionListFilter _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.RemoveFilter(m_param1, m_callback);              
			}
		}

		#endregion

		#region Transaction

		/// <summary>
		/// Queued by ApplyCurrencyRatesToTransaction; storage reports back through the three-value
		/// TransactionRatesCallback.
		/// </summary>
		private class ApplyCurrencyRatesToTransactionWorkingItem : WorkingItem
		{
			private TransactionApplyRatesResult m_callback;
			private TransactionEntry m_param1;

			public ApplyCurrencyRatesToTransactionWorkingItem(MainFileStorage _storage, TransactionEntry _param1, TransactionApplyRatesResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.ApplyCurrencyRatesToTransaction(m_param1, m_callback);              
			}
		}
		
		/// <summary>
		/// m_callback may be null here, because InsertScheduledTransactions does not wrap a null
		/// callback.
		/// </summary>
		private class InsertScheduledTransactionsWorkingItem : WorkingItem
		{
			private GetTransactionsResult m_callback;

			public InsertScheduledTransactionsWorkingItem(MainFileStorage _storage, GetTransactionsResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.InsertScheduledTransactions(m_callback);              
			}
		}

		#endregion
		
		#region Listviews
		
		/// <summary>
		/// Queued by GetFilters; the result is an ArrayList.
		/// </summary>
		private class GetFiltersWorkingItem : WorkingItem
		{
			private GetListResult m_callback;

			public GetFiltersWorkingItem(MainFileStorage _storage, GetListResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetFilters(m_callback);              
			}
		}

		/// <summary>
		/// Queued by GetBudgets; the result is an ArrayList.
		/// </summary>
		private class GetBudgetsWorkingItem : WorkingItem
		{
			private GetListResult m_callback;

			public GetBudgetsWorkingItem(MainFileStorage _storage, GetListResult _callback) : base(_storage)
			{
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetBudgets(m_callback);              
			}
		}
		
		/// <summary>
		/// Queued by SaveBudget; the result goes through OperationCallback.
		/// </summary>
		private class SaveBudgetWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private Budget m_param1;
			
			public SaveBudgetWorkingItem(MainFileStorage _storage, Budget _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SaveBudget(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued by RemoveBudget; the result goes through OperationCallback.
		/// </summary>
		private class RemoveBudgetWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private Budget m_param1;

			public RemoveBudgetWorkingItem(MainFileStorage _storage, Budget _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.RemoveBudget(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued by GetBudgetReport; the report rows come back as an ArrayList through
		/// GetListCallback.
		/// </summary>
		private class BudgetReportWorkingItem : WorkingItem
		{
			private GetListResult m_callback;
			private Budget m_param1;

			public BudgetReportWorkingItem(MainFileStorage _storage, Budget _param1, GetListResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.GetBudgetReport(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// m_param1 is the account and m_param2 the beginning sum, passed to SetBeginningBalance in
		/// that order.
		/// </summary>
		private class SetBalanceWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private ITag m_param1;
			private decimal m_param2;
			
			public SetBalanceWorkingItem(MainFileStorage _storage, ITag _param1, decimal _param2, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SetBeginningBalance(m_param1, m_param2, m_callback);
			}
		}

		/// <summary>
		/// Queued by CalculateReport; storage reports the Report through GetReportCallback.
		/// </summary>
		private class GetReportWorkingItem : WorkingItem
		{
			private GetReportResult m_callback;
			private Report m_param1;

			public GetReportWorkingItem(MainFileStorage _storage, Report _param1, GetReportResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.CalculateReport(m_param1, m_callback);              
			}
		}

		/// <summary>
		/// Queued by SetDefaultAccount; the result goes through OperationCallback.
		/// </summary>
		private class SetDefaultWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private ITag m_param1;
			
			public SetDefaultWorkingItem(MainFileStorage _storage, ITag _param1, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.SetDefaultAccount(m_param1, m_callback);
			}
		}

		/// <summary>
		/// m_param1 is the target path and m_param2 the filter, passed to ExportToCSV in that
		/// order.
		/// </summary>
		private class ExportCSVWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private string m_param1;
			private ITransactionFilter m_param2;
			
			public ExportCSVWorkingItem(MainFileStorage _storage, string _param1, ITransactionFilter _param2, OperationResult _callback) : base(_storage)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;

				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.ExportToCSV(m_param1, m_param2, m_callback);
			}
		}
		
		/// <summary>
		/// Holds its single argument, the filter, in a field named m_param2.
		/// </summary>
		private class PurgeWorkingItem : WorkingItem
		{
			private OperationResult m_callback;
			private ITransactionFilter m_param2;
			
			public PurgeWorkingItem(MainFileStorage _storage, ITransactionFilter _param2, OperationResult _callback) : base(_storage)
			{
				this.m_param2 = _param2;
				this.m_callback = _callback;
			}
			
			public override void DoJob()
			{
				m_mainStorage.Purge(m_param2, m_callback);
			}
		}

		#endregion

		#endregion
		
		#region Callback wrappers

		/// <summary>
		/// Base for the result relays. A derived class stores the values that storage reports in
		/// its fields, then DoCallback marshals DummyCallback onto the form's thread, and
		/// DummyCallback calls the caller's delegate with those fields. Each request creates its
		/// own wrapper, so the fields only ever hold that request's results.
		/// </summary>
		private abstract class CallbackWrapper
		{
			/// <summary>
			/// Has the EventHandler signature so it can be passed to Invoke; sender and args are
			/// not used.
			/// </summary>
			protected abstract void DummyCallback(object sender, EventArgs _args);

			private MainForm m_host;

			protected CallbackWrapper(MainForm _host)
			{
				this.m_host = _host;
			}

			/// <summary>
			/// Called on the worker thread after the result fields have been set.
			/// </summary>
			protected void DoCallback()
			{
				// While the form reports that it is closing, the result is dropped and the
				// caller's callback is never called.
				if (m_host.IsClosing)
				{
					return;
				}

				// Invoke is synchronous, so the worker waits here until the UI thread has run
				// DummyCallback. The fields are read before the worker moves on, and the next
				// queued job starts only after the UI has handled this result.
				m_host.Invoke(new EventHandler(DummyCallback));
			}
		}

		/// <summary>
		/// Relays results made of a string and an object from save, remove, set, export and purge
		/// requests.
		/// </summary>
		private sealed class OperationCallback : CallbackWrapper
		{
			private OperationResult m_callback;
			private string m_param1;
			private object m_param2;

			public OperationCallback(OperationResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			/// <summary>
			/// Runs on the form's thread through Invoke.
			/// </summary>
			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2);
			}

			/// <summary>
			/// The delegate handed to storage, which calls it on the worker thread.
			/// </summary>
			public void OperationResult(string _param1, object _param2)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;
				DoCallback();
			}
		}

		/// <summary>
		/// Relays a TagCollection of accounts together with a CurrencySum.
		/// </summary>
		private sealed class GetAccountsCallback : CallbackWrapper
		{
			private GetAccountsResult m_callback;
			private TagCollection m_param1;
			private CurrencySum m_param2;

			public GetAccountsCallback(GetAccountsResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2);
			}

			/// <summary>
			/// Stores both values before DoCallback so that DummyCallback can read them on the UI
			/// thread.
			/// </summary>
			public void GetAccountsResult(TagCollection _param1, CurrencySum _param2)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;
				DoCallback();
			}
		}
		
		/// <summary>
		/// Relays a CurrencyCollection for the currency requests.
		/// </summary>
		private sealed class GetCurrenciesCallback : CallbackWrapper
		{
			private GetCurrenciesResult m_callback;
			private CurrencyCollection m_param1;

			public GetCurrenciesCallback(GetCurrenciesResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}

			public void GetCurrenciesResult(CurrencyCollection _param1)
			{
				this.m_param1 = _param1;
				DoCallback();
			}
		}
		
		/// <summary>
		/// Relays a TagCollection for every tag request that goes through the queue.
		/// </summary>
		private sealed class GetTagsCallback : CallbackWrapper
		{
			private GetTagsResult m_callback;
			private TagCollection m_param1;

			public GetTagsCallback(GetTagsResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}

			public void GetTagsResult(TagCollection _param1)
			{
				this.m_param1 = _param1;
				DoCallback();
			}
		}

		/// <summary>
		/// Relays a CurrencyRateCollection for the get, create and edit rate requests.
		/// </summary>
		private sealed class GetRatesCallback : CallbackWrapper
		{
			private GetRatesResult m_callback;
			private CurrencyRateCollection m_param1;

			public GetRatesCallback(GetRatesResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}

			public void GetRatesResult(CurrencyRateCollection _param1)
			{
				this.m_param1 = _param1;
				DoCallback();
			}
		}
		
		/// <summary>
		/// Relays transactions and a CurrencySum for the query, create, split, edit and
		/// scheduled-insert requests.
		/// </summary>
		private sealed class GetTransactionsCallback : CallbackWrapper
		{
			private GetTransactionsResult m_callback;
			private TransactionEntryCollection m_param1;
			private CurrencySum m_param2;

			public GetTransactionsCallback(GetTransactionsResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2);
			}

			public void GetTransactionsResult(TransactionEntryCollection _param1, CurrencySum _param2)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;
				DoCallback();
			}
		}
		
		/// <summary>
		/// Relays an ArrayList for the filter, budget and budget report requests.
		/// </summary>
		private sealed class GetListCallback : CallbackWrapper
		{
			private GetListResult m_callback;
			private ArrayList m_param1;

			public GetListCallback(GetListResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}

			public void GetListResult(ArrayList _param1)
			{
				this.m_param1 = _param1;
				DoCallback();
			}
		}

		/// <summary>
		/// Relays the three values reported by ApplyCurrencyRatesToTransaction.
		/// </summary>
		private sealed class TransactionRatesCallback : CallbackWrapper
		{
			private TransactionApplyRatesResult m_callback;
			private string m_param1;
			private TransactionEntry m_param2;
			private ApplyRateResult m_param3;

			public TransactionRatesCallback(TransactionApplyRatesResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2, m_param3);
			}

			/// <summary>
			/// All three fields are set before DoCallback, so the UI callback receives them
			/// together.
			/// </summary>
			public void TransactionRatesResult(string _param1, TransactionEntry _param2, ApplyRateResult _param3)
			{
				this.m_param1 = _param1;
				this.m_param2 = _param2;
				this.m_param3 = _param3;
				DoCallback();
			}
		}

		/// <summary>
		/// Relays the Report produced by CalculateReport.
		/// </summary>
		private sealed class GetReportCallback : CallbackWrapper
		{
			private GetReportResult m_callback;
			private Report m_param1;

			public GetReportCallback(GetReportResult _callback, MainForm _host) : base(_host)
			{
				this.m_callback = _callback;
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}

			public void GetReportResult(Report _param1)
			{
				this.m_param1 = _param1;
				DoCallback();
			}
		}

		#endregion
	}
}
