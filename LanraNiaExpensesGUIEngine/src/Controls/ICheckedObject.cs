/*
 * Contract for any object exposing a readable and writable Checked flag.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
    public interface ICheckedObject
    {
        bool Checked { get; set; }
    }
}
