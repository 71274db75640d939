using System;
using System.Collections;
using System.IO;
using System.Reflection;
using CompactSerialization;
using LanraNia.Expenses;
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
