using System;
using System.Collections;
using System.IO;
using System.Reflection;
using CompactSerialization;
using LanraNia.Expenses;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using Xunit;

// The storage keeps its data in static fields, as in the program, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanraNia.Tests
{
	/// <summary>
	/// Shared set-up: the program's own type registration, and a folder with a main file made by
	/// the program's own generator.
	/// </summary>
	internal static class Program
	{
		private static bool s_registered;

		public static void Register()
		{
			if (s_registered) return;
			typeof(MainForm).GetMethod("RegisterSerializeableTypes", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, null);
			s_registered = true;
		}

		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "lanranía-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static void Ok(string _error, object _obj) { Assert.Null(_error); }

		/// <summary>
		/// A tag made and saved under _parent through the storage, as the tag screens do.
		/// </summary>
		public static ITag NewTag(MainFileStorage _storage, ITag _parent, string _name, Currency _currency = null)
		{
			ITag tag = null;
			_storage.CreateTag(r => tag = r[0]);
			tag.Name = _name;
			tag.Currency = _currency;
			_storage.SaveTag(tag, _parent, Ok);
			return tag;
		}

		/// <summary>
		/// A rate made and saved through the storage, as the rate screen does.
		/// </summary>
		public static CurrencyRate NewRate(MainFileStorage _storage, Currency _to, Currency _from, decimal _value, DateTime _start)
		{
			CurrencyRate rate = null;
			_storage.CreateRate(r => rate = r[0]);
			rate.CurrencyTo = _to;
			rate.CurrencyFrom = _from;
			rate.RateValue = _value;
			rate.StartDate = _start;
			_storage.SaveRate(rate, Ok);
			return rate;
		}

		/// <summary>
		/// Writes main.stor with the program's own generator into a new folder and loads it. With
		/// an opening entry, the first income tag is marked "#" so SaveFile books one.
		/// </summary>
		public static MainFileStorage LoadNew(bool openingEntry, out string folder)
		{
			Register();
			folder = NewFolder();
			string old = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(folder);
			try
			{
				ArrayList currencies, tags;
				MainFileStorage.NewToData(out currencies, out tags);
				if (openingEntry)
				{
					MainFileStorage.ObjectData income = (MainFileStorage.ObjectData)((MainFileStorage.ObjectData)tags[2]).Children[0];
					income.Name = "#" + income.Name;
				}
				MainFileStorage.SaveFromData(currencies, tags);
			}
			finally { Directory.SetCurrentDirectory(old); }
			MainFileStorage storage = new MainFileStorage();
			storage.Load(folder, "//main.stor");
			return storage;
		}
	}
}
