/*
 * Defines the asynchronous storage contract for transactions, saved list filters, budgets and
 * reports. It uses the same void-plus-callback style as ITagStorage and reuses its OperationResult
 * delegate for saves, removals, export and purge. Transaction queries and the create, split and
 * edit calls deliver entries together with a CurrencySum balance through GetTransactionsResult.
 */
using System.Collections;
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.Storage
{
    #region Delegates
    /// <summary>
    /// Reports an error message, the entry and the ApplyRateResult conversion data in one callback.
    /// </summary>
    public delegate void TransactionApplyRatesResult (string _errorMessage, TransactionEntry _entry, ApplyRateResult _conversionData);
    public delegate void GetTransactionsResult(TransactionEntryCollection _result, CurrencySum _balance);
    public delegate void GetListResult(ArrayList _result);
    public delegate void GetReportResult(Report _result);
    #endregion

    public interface ITransactionStorage
    {
        void GetTransactions(ITransactionFilter _filter, GetTransactionsResult _callback);

        void CreateTransaction(GetTransactionsResult _callback);

        /// <summary>
        /// A split is created from an existing parent entry.
        /// </summary>
        void CreateSplit(TransactionEntry _parent, GetTransactionsResult _callback);

        void EditTransaction(TransactionEntry _entry, GetTransactionsResult _callback);

        void SaveTransaction(TransactionEntry _entry, OperationResult _callback);

        void RemoveTransaction(TransactionEntry _entry, OperationResult _callback);

        void GetFilters(GetListResult _callback);

        void SaveFilter(TransactionListFilter _entry, OperationResult _callback);

        void RemoveFilter(TransactionListFilter _entry, OperationResult _callback);
        
		void ApplyCurrencyRatesToTransaction (TransactionEntry _entry, TransactionApplyRatesResult _callback);

        void InsertScheduledTransactions(GetTransactionsResult _callback);
        
        // reports
        void GetBudgets(GetListResult _callback);

        void SaveBudget(Budget _entry, OperationResult _callback);

        void RemoveBudget(Budget _entry, OperationResult _callback);
        
		void GetBudgetReport (Budget _entry, GetListResult _callback);

        void CalculateReport(Report _report, GetReportResult _callback);
        
        /// <summary>
        /// Export and purge select transactions with the same ITransactionFilter type that
        /// GetTransactions uses.
        /// </summary>
        void ExportToCSV (string _path, ITransactionFilter _filter, OperationResult _callback);

        void Purge(ITransactionFilter _filter, OperationResult _callback);
    }
}
