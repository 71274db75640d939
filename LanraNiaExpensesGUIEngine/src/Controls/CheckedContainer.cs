/*
 * Wraps any object with a checked flag and a display name, so the object can be shown by that name
 * and toggled through ICheckedObject.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	public class CheckedContainer : ICheckedObject
	{
		public object Object;
		private bool m_checked;
		private string m_name;

		/// <summary>
		/// The name defaults to the object's ToString(), so a null object throws here.
		/// </summary>
		public CheckedContainer(object _obj, bool _check) : this(_obj, _check, _obj.ToString())
		{
		}

		public CheckedContainer(object _obj, bool _check, string _name)
		{
			Object = _obj;
			m_checked = _check;
			m_name = _name;
		}
		#region Implementation of ICheckedObject
		public bool Checked
		{
			get
			{
				return m_checked;
			}
			set
			{
				m_checked = value;
			}
		}
		#endregion

		public override string ToString()
		{
			return m_name;
		}
	}
}
