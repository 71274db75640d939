/*
 * Pairs a decimal amount with an optional Currency. It is serialized as the currency object
 * followed by the sum, and can be turned into text or copied field by field.
 */
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	public sealed class CurrencySum : ICompactSerializable
	{
		public CurrencySum()
		{}

		public CurrencySum(Currency _curr, decimal _sum)
		{
			Currency = _curr;
			Sum = _sum;
		}
		#region ICompactSerializable Members

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.WriteObject(Currency);
			writer.Write(Sum);
		}

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			Currency = (Currency)reader.ReadObject();
			Sum = reader.ReadDecimal();
		}
		#endregion

		#region Overrided

		/// <summary>
		/// With a currency, the sum is formatted by the "c" currency pattern using the currency's
		/// GetFormat provider. With null, it falls back to the plain decimal text.
		/// </summary>
		static public string ToString(Currency _curr, decimal _sum)
		{
			if (_curr != null)
				return _sum.ToString("c", _curr.GetFormat());
			else 
				return _sum.ToString();
		}

		public override string ToString()
		{
			return ToString(Currency, Sum);
		}
		#endregion
        /// <summary>
        /// Copies the Currency reference and the Sum into a new holder.
        /// </summary>
        internal CurrencySum Clone()
        {
            CurrencySum clone = new CurrencySum();
            clone.Currency = this.Currency;
            clone.Sum = this.Sum;
            return clone;
        }

		public  Currency	Currency	= null;
		public decimal		Sum			= 0;
	}
}
