/*
 * Enumerates arithmetic operations, with None as the enum's default zero value.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
    public enum ArithmeticOperation
    {
        None,
        Plus,
        Minus,
        Multiply,
        Divide,
        Sign
    }
}
