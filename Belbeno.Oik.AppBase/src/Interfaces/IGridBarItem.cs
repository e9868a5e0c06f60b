/*
 * One cell document placed in a grid bar, with its owner, visibility, design flag, far alignment
 * and grid position.
 */
namespace AppBaseNs.Interfaces
{
    public interface IGridBarItem
    {
        IGridBar Owner { get; }
        ICellDocument Document { get; }
        bool IsDesignItem { get; set; }
        bool Visible { get; set; }
        int YIndex { get; set; }
        int XIndex { get; set; }
        bool IsFarAlign { get; set; }
        int GridColumn { get; set; }
        int GridRow { get; set; }
    }
}
