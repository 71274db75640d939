/*
 * Runs storage requests from the user interface on a single background worker thread and hands
 * each result back to the main form. A public request method wraps the caller's result delegate in
 * a callback object bound to the form, packs it with the arguments into a work item, and appends
 * the item to a shared queue under a lock. The worker takes items in arrival order and calls the
 * matching storage method, which reports through the wrapper. The wrapper stores the values and
 * replays them through the form's Invoke. Start must run first so the worker exists and the
 * initial load is queued; Stop queues a save and then a null item that ends the worker loop.
 */
using System;
using System.Collections;
using System.Threading;

namespace LanraNia.Expenses
{
	/// <summary>
	/// Keeps no per-request result state of its own. Each call builds a new work item and a new
	/// callback object, so requests that overlap never share argument or result fields.
	/// </summary>
	internal sealed class BusinessLogicProvider : GUIEngine.IBusinessLogicProvider, Storage.ITagStorage, Storage.ITransactionStorage
	{
		/// <summary>
		/// Only stores the three collaborators. No thread is created and nothing is loaded until
		/// Start is called.
		/// </summary>
		public BusinessLogicProvider(Storage.ConfigStorage _config, MainForm _form, Storage.MainFileStorage _storage)
		{
			m_configStorage = _config;
			m_mainStorage	= _storage;
			m_form = _form;
		}

		/// <summary>
		/// Read directly on the calling thread rather than through the queue, so it answers at once
		/// even while the load item is still pending or running on the worker.
		/// </summary>
		public GUIEngine.GeneralConfig Config
		{
			get
			{
				return m_configStorage.GeneralConfig;
			}
		}

		/// <summary>
		/// Requests queued after this call run after the load item, because the queue is first-in
		/// first-out. The worker may start before the load item is queued, find the queue empty and
		/// block on the signal; the enqueue that follows sets the signal and wakes it.
		/// </summary>
		public void Start()
		{
			// Created with default settings, so this is a foreground thread: it keeps the process
			// alive until its loop exits, which happens only when the null item queued by Stop is
			// dequeued.
			m_worker	= new Thread(new ThreadStart(ProcessWorkingItem));
			m_worker.Start();
			EnqueueWorkingItem(new WorkingItemLoad(m_mainStorage, m_configStorage));
		}

		public void Stop()
		{
			// Queued behind every pending request, so requests already in the queue run before the
			// main file and config are written.
			EnqueueWorkingItem(new WorkingItemSave(m_mainStorage, m_configStorage));
			// Null is the stop marker. When the worker dequeues it the loop breaks and the thread
			// ends, and anything queued after it is never processed.
			EnqueueWorkingItem(null);
		}

		private void EnqueueWorkingItem(WorkingItem _job)
		{
			// The lock guards the non-thread-safe Queue, which both this method on caller threads
			// and the worker loop touch.
			lock(lockpad)
			{
				m_queue.Enqueue(_job);
			}
			// Set outside the lock is enough because the worker rechecks the count on every pass.
			// Example: three requests queued while a job runs set the event three times but leave
			// it signaled once. The worker takes all three on its next passes without waiting. The
			// leftover signal makes one later WaitOne return at once, find the queue empty and
			// wait again.
			m_signal.Set();
		}

		/// <summary>
		/// Each pass removes at most one item while holding the lock, then runs it after the lock
		/// is released, so callers can keep queuing while a long job runs.
		/// </summary>
		private void ProcessWorkingItem()
		{
			while(true)
			{
				WorkingItem workingItem = null;
				lock(lockpad)
				{
					if(m_queue.Count > 0)
					{
						// Only EnqueueWorkingItem adds to this private queue, and it accepts only
						// WorkingItem, so a null here is the marker from Stop. Break leaves the
						// loop from inside the lock statement, which still releases the lock.
						workingItem = m_queue.Dequeue() as WorkingItem;
						if(workingItem == null)
							break;
					}
				}
				// Null at this point means the queue was empty, so the worker blocks until the
				// next enqueue sets the signal. DoJob is called with no try block, so an exception
				// from a job propagates out of this thread method.
				if(workingItem != null)
				{
					workingItem.DoJob();
				}
				else
					m_signal.WaitOne();
			}
		}

		/// <summary>
		/// Base for queued jobs. A subclass captures the storage and its request arguments when the
		/// request is made, and DoJob later runs them on the worker thread.
		/// </summary>
		private abstract class WorkingItem
		{
			protected Storage.MainFileStorage	m_mainStorage = null;
			protected WorkingItem(Storage.MainFileStorage _storage)	{ m_mainStorage = _storage; }
			public abstract void DoJob();
		}

		/// <summary>
		/// Queued by Start, so it runs before any request made after Start.
		/// </summary>
		private class WorkingItemLoad : WorkingItem
		{
			private Storage.ConfigStorage m_configStorage = null;
			public WorkingItemLoad(Storage.MainFileStorage _storage, Storage.ConfigStorage _configStor)
				: base(_storage)
			{
				m_configStorage = _configStor;
			}

			/// <summary>
			/// Order matters: the file is loaded before scheduled transactions are inserted into
			/// it, and the static ScrollList loading flag is cleared last, after both steps.
			/// </summary>
			public override void DoJob()
			{
				// The storage receives both the configured folder and the main file name from the
				// general config.
				m_mainStorage.Load(m_configStorage.GeneralConfig.StorageFilesFolder, m_configStorage.GeneralConfig.MainFileName);
				// Runs once for each load item, so the counter rises by one for each Start.
				m_configStorage.GeneralConfig.IncLaunchedCounter();
				// A null callback means no result is reported back for this insertion. The public
				// InsertScheduledTransactions passes null through the same way when its caller
				// gives none.
				m_mainStorage.InsertScheduledTransactions(null);
				GUIEngine.Controls.ScrollList.DisplayLoadingMessage = false;
			}
		}

		/// <summary>
		/// Queued by Stop immediately before the null marker, so it is the last job the worker
		/// runs.
		/// </summary>
		private class WorkingItemSave : WorkingItem
		{
			private Storage.ConfigStorage m_configStorage = null;
			public WorkingItemSave(Storage.MainFileStorage _storage, Storage.ConfigStorage _configStor)
				: base(_storage)
			{
				m_configStorage = _configStor;
			}

			/// <summary>
			/// The main file is written first. The config, which holds the counter raised during
			/// load, is saved second.
			/// </summary>
			public override void DoJob()
			{
				m_mainStorage.Save(m_configStorage.GeneralConfig.MainFileName);
				m_configStorage.SaveConfig();
			}
		}

		#region IBusinessLogicProvider Members

		#region Accounts
		/// <summary>
		/// Request methods below follow one pattern. Each wraps the caller's delegate in a callback
		/// bound to the form, passes the wrapper's result method to the storage as its delegate,
		/// and queues a work item. The method returns at once, and the result arrives later on the
		/// form's thread through Invoke.
		/// </summary>
		public void GetAccounts(Storage.GetAccountsResult _callback)			{	EnqueueWorkingItem(new GetAccountsWorkingItem(m_mainStorage, new Storage.GetAccountsResult(new GetAccountsCallback(_callback, m_form).GetAccountsResult)));	}
		#endregion

		#region Tags
		public void GetRootTags(Storage.GetTagsResult _callback)				{	EnqueueWorkingItem(new GetRootTagsWorkingItem(m_mainStorage, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));	}
		/// <summary>
		/// Three states: LoadCompleted false and TagsLoaded true calls storage right here on the
		/// calling thread with the caller's unwrapped delegate, so no marshaling through the form
		/// happens and the request does not wait in the queue. LoadCompleted false and TagsLoaded
		/// false queues the request behind the pending work. LoadCompleted true also queues it,
		/// like every other request.
		/// </summary>
		public void GetRootTag(Core.TagCategory _category, Storage.GetTagsResult _callback)
		{
			if((Storage.MainFileStorage.LoadCompleted == false) && (Storage.MainFileStorage.TagsLoaded == true))
				m_mainStorage.GetRootTag(_category, _callback);
			else
				EnqueueWorkingItem(new GetRootTagWorkingItem(m_mainStorage, _category, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));
			}
		/// <summary>
		/// The two GetTags overloads differ only in the work item chosen: this one carries a parent
		/// tag, the next one carries a category, and each reaches the storage overload with the
		/// same parameter.
		/// </summary>
		public void GetTags(Core.ITag _parent, Storage.GetTagsResult _callback)
				{	EnqueueWorkingItem(new GetTagsWorkingItem(m_mainStorage, _parent, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));	}
			public void GetTags(Core.TagCategory _category, Storage.GetTagsResult _callback)
				{	EnqueueWorkingItem(new GetTagsCategoryWorkingItem(m_mainStorage, _category, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));	}
		/// <summary>
		/// Create and Edit answer through GetTagsResult with a tag collection. Save and Remove
		/// answer through OperationResult with a string and an object.
		/// </summary>
		public void CreateTag(Storage.GetTagsResult _callback)					{	EnqueueWorkingItem(new CreateTagWorkingItem(m_mainStorage, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));	}
		public void EditTag(Core.ITag _tag, Storage.GetTagsResult _callback)	{	EnqueueWorkingItem(new EditTagWorkingItem(m_mainStorage, _tag, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));	}
		/// <summary>
		/// _tag and _parent keep their order all the way through: SaveTagWorkingItem stores them as
		/// its first and second parameters.
		/// </summary>
		public void SaveTag(Core.ITag _tag, Core.ITag _parent, Storage.OperationResult _callback)
							{	EnqueueWorkingItem(new SaveTagWorkingItem(m_mainStorage, _tag, _parent, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void RemoveTag(Core.ITag _tag, Storage.OperationResult _callback)
							{	EnqueueWorkingItem(new RemoveTagWorkingItem(m_mainStorage, _tag, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		/// <summary>
		/// Unlike GetRootTag, this call is dropped when the load is unfinished and tags are not yet
		/// loaded. Nothing is queued and the callback is never invoked. When tags are loaded but
		/// the load is unfinished, storage is called on this thread with the raw delegate. The
		/// request is queued only after LoadCompleted becomes true.
		/// </summary>
		public void GetAllTags(Core.TagCategory _category, Storage.GetTagsResult _callback)
		{
			if(Storage.MainFileStorage.LoadCompleted == false)
			{
				if(Storage.MainFileStorage.TagsLoaded == false)
					return;
				m_mainStorage.GetAllTags(_category, _callback);
			}
			else
				EnqueueWorkingItem(new GetAllTagsWorkingItem(m_mainStorage, _category, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));
		}
		/// <summary>
		/// Same three-state rule as the single-category overload. Example: LoadCompleted false with
		/// TagsLoaded false returns with no reply; false with true calls storage directly; true
		/// queues GetAllTagsArrayWorkingItem.
		/// </summary>
		public void GetAllTags(Core.TagCategory[] _category, Storage.GetTagsResult _callback)
		{
			if(Storage.MainFileStorage.LoadCompleted == false)
			{
				if(Storage.MainFileStorage.TagsLoaded == false)
					return;
				m_mainStorage.GetAllTags(_category, _callback);
			}
			else
				EnqueueWorkingItem(new GetAllTagsArrayWorkingItem(m_mainStorage, _category, new Storage.GetTagsResult(new GetTagsCallback(_callback, m_form).GetTagsResult)));
		}
		#endregion

		#region Currencies
		/// <summary>
		/// Create and Edit for currencies answer with a full CurrencyCollection through
		/// GetCurrenciesResult. The operations that change data answer through OperationResult.
		/// </summary>
		public void GetCurrencies(Storage.GetCurrenciesResult _callback)		{	EnqueueWorkingItem(new GetCurrenciesWorkingItem(m_mainStorage, new Storage.GetCurrenciesResult(new GetCurrenciesCallback(_callback, m_form).GetCurrenciesResult)));	}
		public void CreateCurrency(Storage.GetCurrenciesResult _callback)		{	EnqueueWorkingItem(new CreateCurrencyWorkingItem(m_mainStorage, new Storage.GetCurrenciesResult(new GetCurrenciesCallback(_callback, m_form).GetCurrenciesResult)));	}
		public void EditCurrency(Core.Currency _currency, Storage.GetCurrenciesResult _callback)
						{	EnqueueWorkingItem(new EditCurrencyWorkingItem(m_mainStorage, _currency, new Storage.GetCurrenciesResult(new GetCurrenciesCallback(_callback, m_form).GetCurrenciesResult)));	}
		/// <summary>
		/// The _home flag travels unchanged to the storage's SaveCurrency. Setting the home
		/// currency alone is a separate queued request below.
		/// </summary>
		public void SaveCurrency(Core.Currency _currency, bool _home, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SaveCurrencyWorkingItem(m_mainStorage, _currency, _home, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void SetHomeCurrency(Core.Currency _currency, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SetHomeCurrencyWorkingItem(m_mainStorage, _currency, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void RemoveCurrency(Core.Currency _currency, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new RemoveCurrencyWorkingItem(m_mainStorage, _currency, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		#endregion

		#region Rates
		/// <summary>
		/// Rates follow the currency pattern: reads, Create and Edit answer with a
		/// CurrencyRateCollection, while Save and Remove answer through OperationResult.
		/// </summary>
		public void GetRates(Storage.GetRatesResult _callback)					{	EnqueueWorkingItem(new GetRatesWorkingItem(m_mainStorage, new Storage.GetRatesResult(new GetRatesCallback(_callback, m_form).GetRatesResult)));	}
		public void CreateRate(Storage.GetRatesResult _callback)				{	EnqueueWorkingItem(new CreateRateWorkingItem(m_mainStorage, new Storage.GetRatesResult(new GetRatesCallback(_callback, m_form).GetRatesResult)));	}
		public void EditRate(Core.CurrencyRate _rate, Storage.GetRatesResult _callback)
						{	EnqueueWorkingItem(new EditRateWorkingItem(m_mainStorage, _rate, new Storage.GetRatesResult(new GetRatesCallback(_callback, m_form).GetRatesResult)));	}
		public void SaveRate(Core.CurrencyRate _rate, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SaveRateWorkingItem(m_mainStorage, _rate, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void RemoveRate(Core.CurrencyRate _rate, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new RemoveRateWorkingItem(m_mainStorage, _rate, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		#endregion

		#region Transactions
		/// <summary>
		/// The filter is stored by reference in the work item and read only when the item runs.
		/// Changes made to it before then are seen by the storage.
		/// </summary>
		public void GetTransactions(Core.ITransactionFilter _filter, Storage.GetTransactionsResult _callback)
						{	EnqueueWorkingItem(new GetTransactionsWorkingItem(m_mainStorage, _filter, new Storage.GetTransactionsResult(new GetTransactionsCallback(_callback, m_form).GetTransactionsResult)));	}
		/// <summary>
		/// Same three-state rule as GetAllTags. While loading, with tags available, storage's
		/// CreateTransactionImmediately runs on this thread with the raw delegate. With tags not
		/// loaded the call is dropped with no reply. After the load completes the queued
		/// CreateTransaction is used instead.
		/// </summary>
		public void CreateTransaction(Storage.GetTransactionsResult _callback)
		{
			if(Storage.MainFileStorage.LoadCompleted == false)
			{
				if(Storage.MainFileStorage.TagsLoaded == false)
					return;
				m_mainStorage.CreateTransactionImmediately(_callback);
			}
			else
				EnqueueWorkingItem(new CreateTransactionWorkingItem(m_mainStorage, new Storage.GetTransactionsResult(new GetTransactionsCallback(_callback, m_form).GetTransactionsResult)));
		}

		/// <summary>
		/// The parent entry is passed by reference to the storage when the item runs.
		/// </summary>
		public void CreateSplit(Core.TransactionEntry _parent, Storage.GetTransactionsResult _callback)
						{	EnqueueWorkingItem(new CreateSplitWorkingItem(m_mainStorage, _parent, new Storage.GetTransactionsResult(new GetTransactionsCallback(_callback, m_form).GetTransactionsResult)));	}
		public void EditTransaction(Core.TransactionEntry _entry, Storage.GetTransactionsResult _callback)
						{	EnqueueWorkingItem(new EditTransactionWorkingItem(m_mainStorage, _entry, new Storage.GetTransactionsResult(new GetTransactionsCallback(_callback, m_form).GetTransactionsResult)));	}
		public void SaveTransaction(Core.TransactionEntry _entry, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SaveTransactionWorkingItem(m_mainStorage, _entry, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void RemoveTransaction(Core.TransactionEntry _entry, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new RemoveTransactionWorkingItem(m_mainStorage, _entry, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		#endregion

		#region  Filters
		/// <summary>
		/// Filters and budgets return plain ArrayLists through GetListResult, so callers cast the
		/// elements themselves.
		/// </summary>
		public void GetFilters(Storage.GetListResult _callback)
						{	EnqueueWorkingItem(new GetFiltersWorkingItem(m_mainStorage, new Storage.GetListResult(new GetListCallback(_callback, m_form).GetListResult)));	}
		public void SaveFilter(Core.TransactionListFilter _entry, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SaveFilterWorkingItem(m_mainStorage, _entry, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void RemoveFilter(Core.TransactionListFilter _entry, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new RemoveFilterWorkingItem(m_mainStorage, _entry, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		#endregion

		/// <summary>
		/// The answer has three parts, a string, an entry and an ApplyRateResult, all replayed
		/// together on the form's thread by TransactionRatesCallback.
		/// </summary>
		public void ApplyCurrencyRatesToTransaction(Core.TransactionEntry _entry, Storage.TransactionApplyRatesResult _callback)
						{	EnqueueWorkingItem(new ApplyCurrencyRatesToTransactionWorkingItem(m_mainStorage, _entry, new Storage.TransactionApplyRatesResult(new TransactionRatesCallback(_callback, m_form).TransactionRatesResult)));	}

		/// <summary>
		/// A null callback stays null instead of being wrapped, as in the load item, so no result
		/// is marshaled to the form. A non-null callback is wrapped like the others.
		/// </summary>
		public void InsertScheduledTransactions(Storage.GetTransactionsResult _callback)
						{	EnqueueWorkingItem(new InsertScheduledTransactionsWorkingItem(m_mainStorage, _callback==null ? null : new Storage.GetTransactionsResult(new GetTransactionsCallback(_callback, m_form).GetTransactionsResult)));	}

		#region  Budgets
		public void GetBudgets(Storage.GetListResult _callback)
						{	EnqueueWorkingItem(new GetBudgetsWorkingItem(m_mainStorage, new Storage.GetListResult(new GetListCallback(_callback, m_form).GetListResult)));	}
		public void SaveBudget(Core.Budget _entry, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SaveBudgetWorkingItem(m_mainStorage, _entry, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		public void RemoveBudget(Core.Budget _entry, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new RemoveBudgetWorkingItem(m_mainStorage, _entry, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		/// <summary>
		/// The report is returned as an ArrayList through the same list callback type used for
		/// budgets and filters.
		/// </summary>
		public void GetBudgetReport(Core.Budget _entry, Storage.GetListResult _callback)
						{	EnqueueWorkingItem(new BudgetReportWorkingItem(m_mainStorage, _entry, new Storage.GetListResult(new GetListCallback(_callback, m_form).GetListResult)));	}
		#endregion

		#region Actions
		/// <summary>
		/// The decimal sum is copied into the work item when the call is made, so the value used is
		/// the one at call time.
		/// </summary>
		public void SetBeginningBalance(Core.ITag _account, decimal _sum, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SetBalanceWorkingItem(m_mainStorage, _account, _sum, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}
		#endregion

		#region Report
		/// <summary>
		/// The Report object goes to storage as the request and comes back through GetReportResult
		/// as the result type.
		/// </summary>
		public void CalculateReport(Core.Report _filter, Storage.GetReportResult _callback)
						{	EnqueueWorkingItem(new GetReportWorkingItem(m_mainStorage, _filter, new Storage.GetReportResult(new GetReportCallback(_callback, m_form).GetReportResult)));	}
		#endregion
		#region Settings

		public void SetDefaultAccount(Core.ITag _account, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new SetDefaultWorkingItem(m_mainStorage, _account, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}

		/// <summary>
		/// The path and filter are captured now. The export runs on the worker when the item is
		/// reached, and its outcome is reported through OperationResult.
		/// </summary>
		public void ExportToCSV(string _path, Core.ITransactionFilter _filter, Storage.OperationResult _callback)
						{	EnqueueWorkingItem(new ExportCSVWorkingItem(m_mainStorage, _path, _filter, new Storage.OperationResult(new OperationCallback(_callback, m_form).OperationResult)));	}

		#endregion

		#endregion

		#region IBusinessLogicProvider Working Items
		/// <summary>
		/// Work items below store their arguments, and in DoJob pass them, together with the
		/// callback, to one storage method. They run on the worker thread, in the order they were
		/// queued.
		/// </summary>
		private class GetAccountsWorkingItem : WorkingItem
		{
			private Storage.GetAccountsResult m_callback;
			public GetAccountsWorkingItem(Storage.MainFileStorage _storage, Storage.GetAccountsResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.GetAccounts(m_callback);
			}
		}

		private class GetRootTagsWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			public GetRootTagsWorkingItem(Storage.MainFileStorage _storage, Storage.GetTagsResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.GetRootTags(m_callback);
			}
		}

		/// <summary>
		/// Reached only when GetRootTag did not take its direct path.
		/// </summary>
		private class GetRootTagWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			private Core.TagCategory m_param1;
			public GetRootTagWorkingItem(Storage.MainFileStorage _storage, Core.TagCategory _param1, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				// m_callback here is always the wrapped delegate, so the storage's reply is
				// marshaled to the form.
				m_mainStorage.GetRootTag(m_param1, m_callback);
			}
		}

		private class GetTagsWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			private Core.ITag m_param1;
			public GetTagsWorkingItem(Storage.MainFileStorage _storage, Core.ITag _param1, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetTags(m_param1, m_callback);
			}
		}

		private class GetTagsCategoryWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			private Core.TagCategory m_param1;
			public GetTagsCategoryWorkingItem(Storage.MainFileStorage _storage, Core.TagCategory _param1, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetTags(m_param1, m_callback);
			}
		}

		private class CreateTagWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			public CreateTagWorkingItem(Storage.MainFileStorage _storage, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.CreateTag(m_callback);
			}
		}

		private class EditTagWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			private Core.ITag m_param1;
			public EditTagWorkingItem(Storage.MainFileStorage _storage, Core.ITag _param1, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.EditTag(m_param1, m_callback);
			}
		}

		/// <summary>
		/// m_param1 is the tag being saved and m_param2 its parent, in the order SaveTag received
		/// them.
		/// </summary>
		private class SaveTagWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.ITag m_param1;
			private Core.ITag m_param2;
			public SaveTagWorkingItem(Storage.MainFileStorage _storage, Core.ITag _param1, Core.ITag _param2, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SaveTag(m_param1, m_param2, m_callback);
			}
		}

		private class RemoveTagWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.ITag m_param1;
			public RemoveTagWorkingItem(Storage.MainFileStorage _storage, Core.ITag _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.RemoveTag(m_param1, m_callback);
			}
		}

		/// <summary>
		/// Queued only after LoadCompleted is true. Before that, GetAllTags either calls storage
		/// directly or drops the call.
		/// </summary>
		private class GetAllTagsWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			private Core.TagCategory m_param1;
			public GetAllTagsWorkingItem(Storage.MainFileStorage _storage, Core.TagCategory _param1, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetAllTags(m_param1, m_callback);
			}
		}

		private class GetAllTagsArrayWorkingItem : WorkingItem
		{
			private Storage.GetTagsResult m_callback;
			/// <summary>
			/// Holds the caller's array reference, so changes to the array before the job runs are
			/// seen by the storage.
			/// </summary>
			private Core.TagCategory[] m_param1;
			public GetAllTagsArrayWorkingItem(Storage.MainFileStorage _storage, Core.TagCategory[] _param1, Storage.GetTagsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetAllTags(m_param1, m_callback);
			}
		}

		private class GetCurrenciesWorkingItem : WorkingItem
		{
			private Storage.GetCurrenciesResult m_callback;
			public GetCurrenciesWorkingItem(Storage.MainFileStorage _storage, Storage.GetCurrenciesResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.GetCurrencies(m_callback);
			}
		}

		private class CreateCurrencyWorkingItem : WorkingItem
		{
			private Storage.GetCurrenciesResult m_callback;
			public CreateCurrencyWorkingItem(Storage.MainFileStorage _storage, Storage.GetCurrenciesResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.CreateCurrency(m_callback);
			}
		}

		private class EditCurrencyWorkingItem : WorkingItem
		{
			private Storage.GetCurrenciesResult m_callback;
			private Core.Currency m_param1;
			public EditCurrencyWorkingItem(Storage.MainFileStorage _storage, Core.Currency _param1, Storage.GetCurrenciesResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.EditCurrency(m_param1, m_callback);
			}
		}

		private class SaveCurrencyWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.Currency m_param1;
			/// <summary>
			/// The home-currency flag from SaveCurrency, passed through untouched.
			/// </summary>
			private bool m_param2;
			public SaveCurrencyWorkingItem(Storage.MainFileStorage _storage, Core.Currency _param1, bool _param2, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SaveCurrency(m_param1, m_param2, m_callback);
			}
		}

		private class SetHomeCurrencyWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.Currency m_param1;
			public SetHomeCurrencyWorkingItem(Storage.MainFileStorage _storage, Core.Currency _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SetHomeCurrency(m_param1, m_callback);
			}
		}

		private class RemoveCurrencyWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.Currency m_param1;
			public RemoveCurrencyWorkingItem(Storage.MainFileStorage _storage, Core.Currency _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.RemoveCurrency(m_param1, m_callback);
			}
		}

		private class GetRatesWorkingItem : WorkingItem
		{
			private Storage.GetRatesResult m_callback;
			public GetRatesWorkingItem(Storage.MainFileStorage _storage, Storage.GetRatesResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.GetRates(m_callback);
			}
		}

		private class CreateRateWorkingItem : WorkingItem
		{
			private Storage.GetRatesResult m_callback;
			public CreateRateWorkingItem(Storage.MainFileStorage _storage, Storage.GetRatesResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.CreateRate(m_callback);
			}
		}

		private class EditRateWorkingItem : WorkingItem
		{
			private Storage.GetRatesResult m_callback;
			private Core.CurrencyRate m_param1;
			public EditRateWorkingItem(Storage.MainFileStorage _storage, Core.CurrencyRate _param1, Storage.GetRatesResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.EditRate(m_param1, m_callback);
			}
		}

		private class SaveRateWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.CurrencyRate m_param1;
			public SaveRateWorkingItem(Storage.MainFileStorage _storage, Core.CurrencyRate _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SaveRate(m_param1, m_callback);
			}
		}

		private class RemoveRateWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.CurrencyRate m_param1;
			public RemoveRateWorkingItem(Storage.MainFileStorage _storage, Core.CurrencyRate _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.RemoveRate(m_param1, m_callback);
			}
		}

		private class GetTransactionsWorkingItem : WorkingItem
		{
			private Storage.GetTransactionsResult m_callback;
			private Core.ITransactionFilter m_param1;
			public GetTransactionsWorkingItem(Storage.MainFileStorage _storage, Core.ITransactionFilter _param1, Storage.GetTransactionsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetTransactions(m_param1, m_callback);
			}
		}

		/// <summary>
		/// Queued only after LoadCompleted is true. Earlier calls use CreateTransactionImmediately
		/// or are dropped.
		/// </summary>
		private class CreateTransactionWorkingItem : WorkingItem
		{
			private Storage.GetTransactionsResult m_callback;
			public CreateTransactionWorkingItem(Storage.MainFileStorage _storage, Storage.GetTransactionsResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.CreateTransaction(m_callback);
			}
		}

		private class CreateSplitWorkingItem : WorkingItem
		{
			private Storage.GetTransactionsResult m_callback;
			private Core.TransactionEntry m_param1;
			public CreateSplitWorkingItem(Storage.MainFileStorage _storage, Core.TransactionEntry _param1, Storage.GetTransactionsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.CreateSplit(m_param1, m_callback);
			}
		}

		private class EditTransactionWorkingItem : WorkingItem
		{
			private Storage.GetTransactionsResult m_callback;
			private Core.TransactionEntry m_param1;
			public EditTransactionWorkingItem(Storage.MainFileStorage _storage, Core.TransactionEntry _param1, Storage.GetTransactionsResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.EditTransaction(m_param1, m_callback);
			}
		}

		private class SaveTransactionWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.TransactionEntry m_param1;
			public SaveTransactionWorkingItem(Storage.MainFileStorage _storage, Core.TransactionEntry _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SaveTransaction(m_param1, m_callback);
			}
		}

		private class RemoveTransactionWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.TransactionEntry m_param1;
			public RemoveTransactionWorkingItem(Storage.MainFileStorage _storage, Core.TransactionEntry _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.RemoveTransaction(m_param1, m_callback);
			}
		}

		private class SaveFilterWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.TransactionListFilter m_param1;
			public SaveFilterWorkingItem(Storage.MainFileStorage _storage, Core.TransactionListFilter _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SaveFilter(m_param1, m_callback);
			}
		}

		private class RemoveFilterWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.TransactionListFilter m_param1;
			public RemoveFilterWorkingItem(Storage.MainFileStorage _storage, Core.TransactionListFilter _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.RemoveFilter(m_param1, m_callback);
			}
		}

		private class ApplyCurrencyRatesToTransactionWorkingItem : WorkingItem
		{
			private Storage.TransactionApplyRatesResult m_callback;
			private Core.TransactionEntry m_param1;
			public ApplyCurrencyRatesToTransactionWorkingItem(Storage.MainFileStorage _storage, Core.TransactionEntry _param1, Storage.TransactionApplyRatesResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.ApplyCurrencyRatesToTransaction(m_param1, m_callback);
			}
		}

		/// <summary>
		/// m_callback may be null, either from the load item or from a caller of
		/// InsertScheduledTransactions that passed null.
		/// </summary>
		private class InsertScheduledTransactionsWorkingItem : WorkingItem
		{
			private Storage.GetTransactionsResult m_callback;
			public InsertScheduledTransactionsWorkingItem(Storage.MainFileStorage _storage, Storage.GetTransactionsResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.InsertScheduledTransactions(m_callback);
			}
		}

		private class GetFiltersWorkingItem : WorkingItem
		{
			private Storage.GetListResult m_callback;
			public GetFiltersWorkingItem(Storage.MainFileStorage _storage, Storage.GetListResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.GetFilters(m_callback);
			}
		}

		private class GetBudgetsWorkingItem : WorkingItem
		{
			private Storage.GetListResult m_callback;
			public GetBudgetsWorkingItem(Storage.MainFileStorage _storage, Storage.GetListResult _callback)
				: base(_storage)
			{	m_callback = _callback;	}

			public override void DoJob()
			{
				m_mainStorage.GetBudgets(m_callback);
			}
		}

		private class SaveBudgetWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.Budget m_param1;
			public SaveBudgetWorkingItem(Storage.MainFileStorage _storage, Core.Budget _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SaveBudget(m_param1, m_callback);
			}
		}

		private class RemoveBudgetWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.Budget m_param1;
			public RemoveBudgetWorkingItem(Storage.MainFileStorage _storage, Core.Budget _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.RemoveBudget(m_param1, m_callback);
			}
		}

		private class BudgetReportWorkingItem : WorkingItem
		{
			private Storage.GetListResult m_callback;
			private Core.Budget m_param1;
			public BudgetReportWorkingItem(Storage.MainFileStorage _storage, Core.Budget _param1, Storage.GetListResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.GetBudgetReport(m_param1, m_callback);
			}
		}

		private class SetBalanceWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.ITag m_param1;
			/// <summary>
			/// A value copy of the sum taken when the request was made.
			/// </summary>
			private decimal m_param2;
			public SetBalanceWorkingItem(Storage.MainFileStorage _storage, Core.ITag _param1, decimal _param2, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SetBeginningBalance(m_param1, m_param2, m_callback);
			}
		}

		/// <summary>
		/// Forwards to the storage's CalculateReport, which answers through the wrapped
		/// GetReportResult.
		/// </summary>
		private class GetReportWorkingItem : WorkingItem
		{
			private Storage.GetReportResult m_callback;
			private Core.Report m_param1;
			public GetReportWorkingItem(Storage.MainFileStorage _storage, Core.Report _param1, Storage.GetReportResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.CalculateReport(m_param1, m_callback);
			}
		}

		private class SetDefaultWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			private Core.ITag m_param1;
			public SetDefaultWorkingItem(Storage.MainFileStorage _storage, Core.ITag _param1, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.SetDefaultAccount(m_param1, m_callback);
			}
		}

		private class ExportCSVWorkingItem : WorkingItem
		{
			private Storage.OperationResult m_callback;
			/// <summary>
			/// m_param1 is the target file path and m_param2 the filter choosing which transactions
			/// are exported.
			/// </summary>
			private string m_param1;
			private Core.ITransactionFilter m_param2;
			public ExportCSVWorkingItem(Storage.MainFileStorage _storage, string _param1, Core.ITransactionFilter _param2, Storage.OperationResult _callback)
				: base(_storage)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				m_callback = _callback;
			}

			public override void DoJob()
			{
				m_mainStorage.ExportToCSV(m_param1, m_param2, m_callback);
			}
		}

		#endregion

		#region Callbacks
		/// <summary>
		/// Base for result adapters. Storage calls a subclass's result method on the worker thread.
		/// The subclass stores the values in fields, then DoCallback replays them on the form's
		/// thread through DummyCallback.
		/// </summary>
		private abstract class CallbackWrapper
		{
			private MainForm m_host;
			protected CallbackWrapper(MainForm _host)			{	m_host = _host;	}
			protected void DoCallback()
			{
				// When the form is closing, the result is dropped and the caller's delegate never
				// runs. Otherwise Invoke blocks the worker until the form's thread has run
				// DummyCallback, so the next job does not start before this result is handled.
				if(!m_host.IsClosing)
					m_host.Invoke(new EventHandler(DummyCallback));
			}
			/// <summary>
			/// Uses the EventHandler signature only so it can be wrapped for Invoke. The sender and
			/// event arguments are ignored by every override here.
			/// </summary>
			protected abstract void DummyCallback(object sender, EventArgs _args);
		}

		private sealed class GetAccountsCallback : CallbackWrapper
		{
			private Storage.GetAccountsResult m_callback;
			public GetAccountsCallback(Storage.GetAccountsResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			Core.TagCollection m_param1;
			Core.CurrencySum m_param2;
			/// <summary>
			/// Both values are stored before DoCallback so DummyCallback, running on the form's
			/// thread, can read them. Each request gets its own wrapper, so values from different
			/// requests never mix.
			/// </summary>
			public void GetAccountsResult(Core.TagCollection _param1, Core.CurrencySum _param2)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				// Runs on the form's thread and hands the stored values to the caller's delegate
				// unchanged.
				m_callback(m_param1, m_param2);
			}
		}

		private sealed class OperationCallback : CallbackWrapper
		{
			private Storage.OperationResult m_callback;
			public OperationCallback(Storage.OperationResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			string m_param1;
			object m_param2;
			/// <summary>
			/// The string and object are passed through unchanged. Their meaning is decided by
			/// storage and the caller.
			/// </summary>
			public void OperationResult(string _param1, object _param2)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2);
			}
		}

		private sealed class GetCurrenciesCallback : CallbackWrapper
		{
			private Storage.GetCurrenciesResult m_callback;
			public GetCurrenciesCallback(Storage.GetCurrenciesResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			Core.CurrencyCollection m_param1;
			public void GetCurrenciesResult(Core.CurrencyCollection _param1)
			{
				m_param1 = _param1;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}
		}

		private sealed class GetTagsCallback : CallbackWrapper
		{
			private Storage.GetTagsResult m_callback;
			public GetTagsCallback(Storage.GetTagsResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			Core.TagCollection m_param1;
			/// <summary>
			/// Used by every tag request that returns a collection, including the queued paths of
			/// GetRootTag and GetAllTags.
			/// </summary>
			public void GetTagsResult(Core.TagCollection _param1)
			{
				m_param1 = _param1;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}
		}

		private sealed class GetRatesCallback : CallbackWrapper
		{
			private Storage.GetRatesResult m_callback;
			public GetRatesCallback(Storage.GetRatesResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			Core.CurrencyRateCollection m_param1;
			public void GetRatesResult(Core.CurrencyRateCollection _param1)
			{
				m_param1 = _param1;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}
		}

		private sealed class GetTransactionsCallback : CallbackWrapper
		{
			private Storage.GetTransactionsResult m_callback;
			public GetTransactionsCallback(Storage.GetTransactionsResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			Core.TransactionEntryCollection m_param1;
			Core.CurrencySum m_param2;
			/// <summary>
			/// Stores the entry collection and the CurrencySum together so both reach the caller in
			/// a single call on the form's thread.
			/// </summary>
			public void GetTransactionsResult(Core.TransactionEntryCollection _param1, Core.CurrencySum _param2)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2);
			}
		}

		private sealed class GetListCallback : CallbackWrapper
		{
			private Storage.GetListResult m_callback;
			public GetListCallback(Storage.GetListResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			System.Collections.ArrayList m_param1;
			/// <summary>
			/// The ArrayList reference is handed over as is, and the caller receives the same list
			/// object storage produced.
			/// </summary>
			public void GetListResult(System.Collections.ArrayList _param1)
			{
				m_param1 = _param1;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}
		}

		private sealed class TransactionRatesCallback : CallbackWrapper
		{
			private Storage.TransactionApplyRatesResult m_callback;
			public TransactionRatesCallback(Storage.TransactionApplyRatesResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			string m_param1;
			Core.TransactionEntry m_param2;
			Core.ApplyRateResult m_param3;
			/// <summary>
			/// All three values are stored before DoCallback so the caller receives one consistent
			/// set.
			/// </summary>
			public void TransactionRatesResult(string _param1, Core.TransactionEntry _param2, Core.ApplyRateResult _param3)
			{
				m_param1 = _param1;
				m_param2 = _param2;
				m_param3 = _param3;

				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1, m_param2, m_param3);
			}
		}

		private sealed class GetReportCallback : CallbackWrapper
		{
			private Storage.GetReportResult m_callback;
			public GetReportCallback(Storage.GetReportResult _callback, MainForm _host)
				: base(_host)
			{	m_callback = _callback;	}

			Core.Report m_param1;
			/// <summary>
			/// Carries the calculated Report back to the caller on the form's thread.
			/// </summary>
			public void GetReportResult(Core.Report _param1)
			{
				m_param1 = _param1;
				DoCallback();
			}

			protected override void DummyCallback(object sender, EventArgs _args)
			{
				m_callback(m_param1);
			}
		}
		#endregion

		#region ITagStorage Members

		#region Work queue, shared with main
		//We use queue to provide consecutive operations entering,
		//the different operation access can be easily synchronized with "lock"
		private readonly object lockpad = new object();
		/// <summary>
		/// Holds WorkingItem objects plus the null stop marker. It is non-generic, so the worker
		/// casts each item on dequeue.
		/// </summary>
		private Queue m_queue		= new Queue();
		/// <summary>
		/// Assigned in Start. Until then no item in the queue is processed.
		/// </summary>
		private Thread m_worker		= null;
		/// <summary>
		/// Starts unsignaled, so the worker blocks when the queue is empty. Each Set releases at
		/// most one wait, and sets made while no one is waiting collapse into one.
		/// </summary>
		private AutoResetEvent m_signal = new AutoResetEvent(false);
		#endregion

		/// <summary>
		/// Supplies the load folder, the file name and the counter, and is saved by the save item.
		/// </summary>
		private Storage.ConfigStorage m_configStorage = null;
		/// <summary>
		/// The form that every callback wrapper checks for closing and uses for Invoke.
		/// </summary>
		private MainForm m_form	= null;
		/// <summary>
		/// Shared by every work item and used directly on the calling thread by the fast paths of
		/// GetRootTag, GetAllTags and CreateTransaction.
		/// </summary>
		private Storage.MainFileStorage m_mainStorage = null;
		#endregion
	}
}
