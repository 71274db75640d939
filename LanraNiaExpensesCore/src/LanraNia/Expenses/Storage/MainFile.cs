/*
 * MainFile is the top-level object of the stored data: currencies, tags, default account, budgets,
 * transactions, rates, scheduled transactions and filters. Serialize writes them in the order
 * Deserialize reads them. Deserialize publishes itself to MainFileStorage and raises TagsLoaded
 * right after the tags and default account are read. This happens before budgets and transactions
 * are read, so that state is already set while they load. FindRoot maps a tag category to a fixed
 * slot in Tags.
 */
using LanraNia.Expenses.Core;
using CompactSerialization;
using CompactSerialization.IO;
using System.Collections;

namespace LanraNia.Expenses.Storage
{
	internal sealed class MainFile : CompactSerialization.ICompactSerializable
	{
		public CurrencyCollection Currencies;
		public TagCollection Tags;
		public TransactionEntryCollection TransactionEntries;
		public CurrencyRateCollection Rates;
		public TransactionEntryCollection ScheduledTransactions;
		public ArrayList Budgets;
		public ITagInternal	DefaultAccount;
		public ArrayList Filters;
        
		public MainFile() {}

		#region ICompactSerializable Members
        public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			Currencies = (CurrencyCollection)reader.ReadObject();
			Tags = (TagCollection)reader.ReadObject();
			DefaultAccount = (ITagInternal)reader.ReadObject();
			// Must run after Tags and DefaultAccount are read, because it walks the account root
			// through FindRoot.
			SetDefaultAccount();
			
			
			MainFileStorage.m_mainFile = this;
			MainFileStorage.TagsLoaded = true;

			Budgets = (ArrayList)reader.ReadObject();
			TransactionEntries = (TransactionEntryCollection)reader.ReadObject();
			Rates = (CurrencyRateCollection)reader.ReadObject();
			ScheduledTransactions = (TransactionEntryCollection)reader.ReadObject();
            // Version 0 data has no filters, so Filters is left unchanged.
            if(applicationVersion > 0)
            {
			    Filters = (ArrayList)reader.ReadObject();
            }
			// Stores the version of the data just read for use elsewhere through MainFileStorage.
			MainFileStorage.MainFileVersion = applicationVersion;
		}


		/// <summary>
		/// Sets the default flag on each direct child of the account root: true only for the tag
		/// that Equals DefaultAccount, false for the rest.
		/// </summary>
		private void SetDefaultAccount()
		{
			TagCollection accounts = FindRoot(TagCategory.Account).Tags;
            for(int i=0; i<accounts.Count; i++)
            {
                ((ITagInternal)accounts[i]).SetDefault(accounts[i].Equals(DefaultAccount));
            }
		}

		/// <summary>
		/// Filters is always written, even though Deserialize reads it only when the version is
		/// above 0.
		/// </summary>
		public void Serialize(CompactBinaryWriter writer)
		{
			writer.WriteObject(Currencies);
			writer.WriteObject(Tags);
			writer.WriteObject(DefaultAccount);
			writer.WriteObject(Budgets);
			writer.WriteObject(TransactionEntries);
			writer.WriteObject(Rates);
			writer.WriteObject(ScheduledTransactions);
			writer.WriteObject(Filters);
		}

		/// <summary>
		/// Expects Tags to hold the seven root tags at indexes 0 to 6 in this category order; any
		/// other category throws ArgumentException.
		/// </summary>
		internal ITagInternal FindRoot(TagCategory _category)
		{
			switch(_category)
			{
				case TagCategory.Account:
					return (ITagInternal)Tags[0];
				case TagCategory.Expense:
					return (ITagInternal)Tags[1];
				case TagCategory.Income:
					return (ITagInternal)Tags[2];
				case TagCategory.Counterparty:
					return (ITagInternal)Tags[3];
				case TagCategory.Custom:
					return (ITagInternal)Tags[4];
                case TagCategory.Split:
                    return (ITagInternal)Tags[5];
                case TagCategory.Transfer:
                    return (ITagInternal)Tags[6];
				default:
					throw new System.ArgumentException("unexpected category:" + _category.ToString());
			}
        }
		#endregion
	}
}
