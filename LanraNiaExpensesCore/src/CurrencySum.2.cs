using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Currency sum wrapper that is serializable.  Currency sum is used to
	/// represent amount in transaction (and account) currency.
	/// </summary>
	public sealed class CurrencySum : ICompactSerializable
	{
		/// <summary>
		/// Null means no currency, and ToString then falls back to plain number formatting.
		/// </summary>
		public Currency Currency = null;

		/// <summary>
		/// Monetary value in currency specified in Currency property.
		/// </summary>
		public decimal Sum = 0m;

		public CurrencySum()
		{
		}

		public CurrencySum(Currency _curr, decimal _sum)
		{
			this.Currency = _curr;
			this.Sum = _sum;
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.WriteObject(this.Currency);
			writer.Write(this.Sum);
		}

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			this.Currency = (Currency) reader.ReadObject();
			this.Sum = reader.ReadDecimal();
		}

		/// <summary>
		/// With a currency, the sum is formatted with the "c" specifier under that currency's
		/// format provider.
		/// </summary>
		public static string ToString(Currency _curr, decimal _sum)
		{
			if (_curr != null)
				return _sum.ToString("c", _curr.GetFormat());
			return _sum.ToString();
		}

		public override string ToString()
		{
			return ToString(this.Currency, this.Sum);
		}

		/// <summary>
		/// The Currency reference is shared and only the sum is copied.
		/// </summary>
		internal CurrencySum Clone()
		{
			CurrencySum newObj = new CurrencySum();
			newObj.Currency = this.Currency;
			newObj.Sum = this.Sum;
			return newObj;
		}
	}
}
