// What a CustomDataGridView's DataContext supplies to colour its cells.
namespace BrineLia
{
    public interface ICustomDataGridView
    {
        System.Drawing.Color GetBackColor(string columnName);
    }
}
