/*
 * Lists arithmetic operations; None is zero, so it is the enum's default value.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Arithmetic operations.
	/// </summary>
	public enum ArithmeticOperation
	{
		None = 0,
		Plus = 1,
		Minus = 2,
		Multiply = 3,
		Divide = 4,
		Sign = 5,
	}
}
