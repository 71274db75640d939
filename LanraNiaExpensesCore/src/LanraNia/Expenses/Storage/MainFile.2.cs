/*
 * Holds the whole saved data set (currencies, tag tree, transactions, rates, scheduled
 * transactions, budgets and default account) and writes and reads it as one compact binary object.
 * Reading restores the fields in the same order that writing emits them, marks the default account
 * and publishes the instance through MainFileStorage partway through.
 */
using System;
using System.Collections;

using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Storage
{
	internal sealed class MainFile : ICompactSerializable
	{
		public LanraNia.Expenses.Core.CurrencyCollection Currencies;
		public LanraNia.Expenses.Core.TagCollection Tags;
		public LanraNia.Expenses.Core.TransactionEntryCollection TransactionEntries;
		public LanraNia.Expenses.Core.CurrencyRateCollection Rates;
		public LanraNia.Expenses.Core.TransactionEntryCollection ScheduledTransactions;
		public ArrayList Budgets;
		public LanraNia.Expenses.Core.ITagInternal DefaultAccount;

		/// <summary>
		/// Each read must match the write order in Serialize, or the wrong object is cast and the
		/// cast throws. The instance is published through MainFileStorage with TagsLoaded raised,
		/// and the default flag is set, after the tags are read but before budgets, transactions,
		/// rates and scheduled transactions.
		/// </summary>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			Currencies = (LanraNia.Expenses.Core.CurrencyCollection)reader.ReadObject();
			Tags = (LanraNia.Expenses.Core.TagCollection)reader.ReadObject();
			DefaultAccount = (LanraNia.Expenses.Core.ITagInternal)reader.ReadObject();
			SetDefaultAccount();
			MainFileStorage.m_mainFile = this;
			MainFileStorage.TagsLoaded = true;
			Budgets = (ArrayList)reader.ReadObject();
			TransactionEntries = (LanraNia.Expenses.Core.TransactionEntryCollection)reader.ReadObject();
			Rates = (LanraNia.Expenses.Core.CurrencyRateCollection)reader.ReadObject();
			ScheduledTransactions = (LanraNia.Expenses.Core.TransactionEntryCollection)reader.ReadObject();
		}

		/// <summary>
		/// The child of the account root that equals DefaultAccount gets the default flag and every
		/// other child has it cleared, so when nothing matches no account stays flagged.
		/// </summary>
		private void SetDefaultAccount()
		{
			Core.TagCollection accounts = this.FindRoot( Core.TagCategory.Account ).Tags;
			for ( int i = 0; i < accounts.Count; i ++ )
				((Core.ITagInternal)accounts[i]).SetDefault( accounts[i].Equals( DefaultAccount ) );
		}

		public void Serialize( CompactBinaryWriter writer )
		{
			writer.WriteObject( Currencies );
			writer.WriteObject( Tags );
			writer.WriteObject( DefaultAccount );
			writer.WriteObject( Budgets );
			writer.WriteObject( TransactionEntries );
			writer.WriteObject( Rates );
			writer.WriteObject( ScheduledTransactions );
		}

		#region Methods

		/// <summary>
		/// Root tags sit at fixed positions in Tags, from Account at index 0 to Transfer at index
		/// 6, so the stored list must keep that order. Any other category throws ArgumentException.
		/// </summary>
		internal Core.ITagInternal FindRoot( Core.TagCategory _category )
		{
			switch ( _category )
			{
				case Core.TagCategory.Account :
					return (Core.ITagInternal)Tags[0];
				case Core.TagCategory.Expense :
					return (Core.ITagInternal)Tags[1];
				case Core.TagCategory.Income :
					return (Core.ITagInternal)Tags[2];
				case Core.TagCategory.Counterparty :
					return (Core.ITagInternal)Tags[3];
				case Core.TagCategory.Custom :
					return (Core.ITagInternal)Tags[4];
				case Core.TagCategory.Split :
					return (Core.ITagInternal)Tags[5];
				case Core.TagCategory.Transfer :
					return (Core.ITagInternal)Tags[6];
				default :
					throw new ArgumentException( "unexpected category:" + _category.ToString() );
			}
		}
		#endregion
	}
}
