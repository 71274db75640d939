using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CompactSerialization;
using LanraNia.Expenses;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Tests
{
	/// <summary>
	/// Runs the real program in this process, as Main does, with its data in a folder of the
	/// test's own, and taps its controls as a finger would.
	/// </summary>
	internal sealed class Driver : IDisposable
	{
		public readonly MainForm Form;
		public readonly string Folder;

		/// <summary>
		/// Starts the program on the data in _folder (a new main file when the folder has none),
		/// pointed there through system.stor as the storage-path option leaves it.
		/// </summary>
		public Driver(string _folder)
		{
			Folder = _folder;
			Program.Register();
			string app = AppDomain.CurrentDomain.BaseDirectory;
			if (!File.Exists(Path.Combine(Folder, "config.stor")))
				File.Copy(Path.Combine(app, "main.stor"), Path.Combine(Folder, "main.stor"), true);
			CompactFormatterServices.SaveObjectFile(Path.Combine(app, "system.stor"), Folder);
			// A new process starts with these cleared.
			MainFileStorage.LoadCompleted = MainFileStorage.TagsLoaded = false;
			Form = new MainForm();
			Form.Show();
			WaitFor(() => MainFileStorage.LoadCompleted && !ScrollList.DisplayLoadingMessage);
			Pump();
		}

		public Driver() : this(Program.NewFolder()) { }

		public object Screen
		{
			get { return Field(Form, "m_currentScreen"); }
		}

		public string ScreenID
		{
			get { return ((IScreen)Screen).ID; }
		}

		/// <summary>
		/// The visible control with the given ID on the current screen, searched depth first.
		/// </summary>
		public IControl Find(string _id)
		{
			foreach (object c in ((BaseScreen)Screen).ChildControls)
			{
				IControl found = Find((IControl)c, _id);
				if (found != null) return found;
			}
			return null;
		}

		private static IControl Find(IControl _control, string _id)
		{
			if (_control == null || !_control.Visible) return null;
			if (_control.ID == _id) return _control;
			for (int i = 0; i < _control.ChildControls.Count; i++)
			{
				IControl found = Find(_control.ChildControls[i], _id);
				if (found != null) return found;
			}
			return null;
		}

		public string Label(string _id)
		{
			IControl c = Find(_id);
			PropertyInfo p = c.GetType().GetProperty("Label");
			return (string)p.GetValue(c, null);
		}

		/// <summary>
		/// A tap in the middle of the control: down and up on the control that owns its window.
		/// </summary>
		public void Tap(string _id)
		{
			IControl c = Find(_id);
			if (c == null) throw new InvalidOperationException("no visible control " + _id + " on " + ScreenID);
			IControl top = c;
			while (top.DrawingControl == null && top.Parent != null) top = top.Parent;
			Rectangle r = c.ClientRectangle;
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
			top.OnMouseDown(e);
			top.OnMouseUp(e);
			Pump();
		}

		/// <summary>
		/// Taps the list row whose label (the object's text) starts with _text.
		/// </summary>
		public void TapRow(string _list, string _text)
		{
			TapRow(Find(_list), _list, _text);
		}

		private void TapRow(IControl _list, string _name, string _text)
		{
			for (int i = 0; i < _list.ChildControls.Count; i++)
			{
				IBusinessControl row = _list.ChildControls[i] as IBusinessControl;
				if (row != null && row.Object != null && row.Object.ToString().StartsWith(_text))
				{
					Tap(_list.ChildControls[i].ID);
					return;
				}
			}
			throw new InvalidOperationException("no row " + _text + " in " + _name);
		}

		public ArrayList Rows(string _list)
		{
			ArrayList rows = new ArrayList();
			IControl list = Find(_list);
			for (int i = 0; i < list.ChildControls.Count; i++)
			{
				IBusinessControl row = list.ChildControls[i] as IBusinessControl;
				if (row != null && row.Object != null) rows.Add(row.Object);
			}
			return rows;
		}

		/// <summary>
		/// Lets the form's thread run what the program's worker hands back, until the worker
		/// has nothing left.
		/// </summary>
		public void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public void WaitFor(Func<bool> _done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!_done())
			{
				if (DateTime.Now > end) throw new TimeoutException();
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// MainMenu's quit: the program saves and closes.
		/// </summary>
		public void Quit()
		{
			object model = Field(Form, "m_model");
			System.Threading.Thread worker = (System.Threading.Thread)Field(model, "m_worker");
			Form.Quit();
			// The worker may still be handing a result back through Invoke, so the form's thread
			// keeps running until the worker has saved and ended.
			while (!worker.Join(10)) Application.DoEvents();
		}

		public void Dispose()
		{
			if (!Form.IsDisposed && !Form.IsClosing)
			{
				Quit();
			}
		}

		/// <summary>
		/// Types _text on the screen's built-in keyboard: each character is tapped on the key that
		/// shows it, once per step of the key's cycle, and the key is left to settle.
		/// </summary>
		public void Type(string _text)
		{
			foreach (char ch in _text)
			{
				KeyButton key = null;
				for (int k = 0; key == null; k++)
				{
					KeyButton candidate = (KeyButton)Find("k_" + k);
					if (candidate == null) throw new InvalidOperationException("no key for " + ch);
					if (candidate.Label.IndexOf(ch) >= 0) key = candidate;
				}
				for (int i = 0; i <= key.Label.IndexOf(ch); i++) Tap(key.ID);
				WaitFor(() => Field(key, "m_state").ToString() == "NewKey");
			}
		}

		/// <summary>
		/// Taps the row of an open select popup whose label starts with _text.
		/// </summary>
		public void TapPopupRow(string _popup, string _text)
		{
			TapRow(((SelectPopup)Find(_popup)).ListCtrl, _popup, _text);
		}

		/// <summary>
		/// The text of the program's error box, or null while it is hidden.
		/// </summary>
		public string Error
		{
			get
			{
				LabelButton box = (LabelButton)Field(Form, "m_messageBox");
				return box.Visible ? box.Label : null;
			}
		}

		public static object Field(object _owner, string _name)
		{
			return _owner.GetType().GetField(_name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_owner);
		}
	}
}
