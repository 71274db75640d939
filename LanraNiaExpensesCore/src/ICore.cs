/*
 * Declares the core contracts of the expenses model: objects identified by an integer ID, date
 * windows and schedules that compute dates from a reference date, a tree of tags with currency
 * balances, and transaction filters and visitors. ITag is the public view of a tag, with its tree,
 * category and balance mostly read-only. The internal ITagInternal adds setters for parent, child
 * collection, balance and default flag, plus a visitor hook, and is reachable only from inside
 * this assembly.
 */
using System;
using System.Collections;
using CompactSerialization;

namespace LanraNia.Expenses.Core
{
	#region Common interfaces
	public interface IDObject
	{
		int ID { get; }
	}
	
	public interface IDateWindow
	{
		string Label { get; set; }
		/// <summary>
		/// Both bounds of the window come back through out parameters, computed relative to the
		/// given reference date.
		/// </summary>
		void GetDates(DateTime _refDate, out DateTime _start, out DateTime _end);		
		/// <summary>
		/// The direction is given as a Sign value such as Plus or Minus.
		/// </summary>
		DateTime NextRefDate(DateTime _refDate, Sign _direction);
		IDateWindow Clone();
	}
	
	public interface ISchedule
	{
		string Label { get; set; }		
		DateTime GetNextOccurence(DateTime _referenceDate);		
		ISchedule Clone();
	}
	
	public interface IPeriodObject
	{
		IDateWindow Period { get; set; }	
		DateTime StartDate { get; set; }
		DateTime EndDate { get; set; }
	}
	#endregion
	#region ITag

	/// <summary>
	/// Backed by a signed byte so that Plus is 1 and Minus is -1.
	/// </summary>
	public enum Sign : sbyte
	{
		Plus = 1,
		Minus = -1,
		None = 1,
	}
	
	public enum TagCategory : byte
	{
		Account,
		Expense,
		Income,
		Counterparty,
		Custom,
		Split,
		Transfer
	}
	
	public enum TagKind : byte
	{
		User,
		Root,
		BeginningBalance
	}

	/// <summary>
	/// Tags are both compactly serializable and identified by ID; Category and Kind have only
	/// getters here, so they cannot be changed through this interface.
	/// </summary>
	public interface ITag : ICompactSerializable, IDObject
	{
		string Name { get; set; } // short name
        Sign Sign { get; } // Plus or Minus
        TagCategory Category { get; } 
		TagKind Kind { get; } 
        Currency Currency { get; set; } // if it's set we have currency account and transactions
        
        int ParentCount { get; } 
        int ChildCount { get; } 
        ITag Parent { get; } 
        CurrencySum GetBalance(); // total balance in account currency 
		ITag Root { get; }
		bool HasParent(ITag _parent);
    	CurrencySum GetBeginningBalance();
    	bool Default { get; }
	}

    internal interface ITagInternal : ITag, ICompactSerializable, IDObject
    {
    	TagCollection Tags { get; set; }
    	void SetParent(ITagInternal _parent);
    	void Visit(ITagVisitor _visitor);
        void SetBalance(decimal _value);
		void SetBeginningBalance(decimal _value);
		bool HasChild(ITag _child);
		void SetDefault(bool _default);
    }

	/// <summary>
	/// Callback type accepted by ITagInternal.Visit.
	/// </summary>
	internal interface ITagVisitor
	{
		void Do(ITagInternal _tag);
	}
	#endregion
	
	#region ITransactionFilter
	public enum TransactionSortOrder : byte
	{
		DateASC
	}
	
	public interface ITransactionFilter
	{
		bool IsInFilter (TransactionEntry _entry);
		ITransactionFilter Clone();
					
		DateTime StartDate { get; set; }
		DateTime EndDate { get; set; }	
		/// <summary>
		/// The ID selections are untyped ArrayLists, so the compiler does not check their element
		/// type.
		/// </summary>
		ArrayList AccountIDs { get; set; }
		ArrayList ExpenseIDs { get; set; }
		ArrayList CounterpartIDs { get; set; }
		ArrayList CustomIDs { get; set; }
		bool CustomTagsClause { get; set; }
		
		string Name { get; }
		void ExpensesFilterShortcut(TagCategory _category);
	}
	#endregion
	#region ITransactionVisitor
	public interface ITransactionVisitor
	{
		void ProcessTransaction(TransactionEntry _entry);
	}
	#endregion
}
