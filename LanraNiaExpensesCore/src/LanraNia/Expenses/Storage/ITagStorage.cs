/*
 * Defines the asynchronous storage contract for tags, currencies and exchange rates: every method
 * returns void and delivers its outcome through a delegate. Queries and the create and edit calls
 * hand back collections through GetTagsResult, GetCurrenciesResult or GetRatesResult. Saves,
 * removals and setters report through OperationResult instead. GetAccounts also returns a
 * CurrencySum balance alongside the account tags.
 */
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.Storage
{
    #region Delegates
    /// <summary>
    /// Carries an error message together with the object the operation acted on.
    /// </summary>
    public delegate void OperationResult(string _errorMessage, object _operatedObject);
    public delegate void GetTagsResult(TagCollection _result);
    public delegate void GetCurrenciesResult(CurrencyCollection _result);
    public delegate void GetRatesResult(CurrencyRateCollection _result);
    public delegate void GetAccountsResult(TagCollection _result, CurrencySum _balance);
    #endregion

    public interface ITagStorage
    {
        void GetRootTags(GetTagsResult _callback);

        void GetRootTag(TagCategory _category, GetTagsResult _callback);

        void GetTags(ITag _parent, GetTagsResult _callback);

        void GetTags(TagCategory _category, GetTagsResult _callback);

        /// <summary>
        /// Takes no input, so the new tag can only arrive through the callback's collection.
        /// </summary>
        void CreateTag(GetTagsResult _callback);

        void EditTag(ITag _tag, GetTagsResult _callback);

        void SaveTag(ITag _tag, ITag _parent, OperationResult _callback);

        void RemoveTag(ITag _tag, OperationResult _callback);
        
		void GetAllTags (TagCategory _category, GetTagsResult _callback);
		
		// this will fetch all tags requested in one DB session, to avoid locking problems when getting other 
		// info on the main thread.
		void GetAllTags (TagCategory[] _category, GetTagsResult _callback);
        
        void GetAccounts(GetAccountsResult _callback);

        void GetCurrencies(GetCurrenciesResult _callback);

        void CreateCurrency(GetCurrenciesResult _callback);

        void EditCurrency(Currency _currency, GetCurrenciesResult _callback);

        void SaveCurrency(Currency _currency, bool _home, OperationResult _callback);

        void SetHomeCurrency(Currency _currency, OperationResult _callback);

        void RemoveCurrency(Currency _currency, OperationResult _callback);

        void GetRates(GetRatesResult _callback);

        void CreateRate(GetRatesResult _callback);

        void EditRate(CurrencyRate _rate, GetRatesResult _callback);

        void SaveRate(CurrencyRate _rate, OperationResult _callback);

        void RemoveRate(CurrencyRate _rate, OperationResult _callback);
        
        /// <summary>
        /// The beginning balance is passed as a plain decimal rather than a CurrencySum.
        /// </summary>
        void SetBeginningBalance(ITag _account, decimal _sum, OperationResult _callback);
        
        void SetDefaultAccount(ITag _selected, OperationResult _result);
    }
}
