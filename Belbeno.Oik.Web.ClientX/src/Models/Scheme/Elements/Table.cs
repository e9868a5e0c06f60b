/*
 * Holds a grid of table cells indexed [column, row], along with the column widths and row heights,
 * and drives the cells in two passes. Resize lays out every cell, and Paint then draws each of
 * them. Both do nothing until cells, widths and heights are all set.
 */
using SkiaSharp;

using System.Collections.Generic;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Table : Element, IResizableElement
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public Modus.TextAlignment TextAlignment { get; set; }

    public Modus.TextVerticalAlignment TextVerticalAlignment { get; set; }

    public List<int> ColumnWidths { get; set; }

    public List<int> RowHeights { get; set; }

    public TableCell[,] Cells { get; set; }

    /// <summary>
    /// This must run before Paint after any change to sizes, text or style, because cells paint
    /// from positions and text blocks cached by their own Resize. Each cell receives its column and
    /// row index.
    /// </summary>
    public void Resize()
    {
        if (Cells is null || ColumnWidths is null || RowHeights is null) return;

        for (var column = 0; column < Cells.GetLength(0); column++)
        {
            for (var row = 0; row < Cells.GetLength(1); row++)
            {
                Cells[column, row].Resize(column, row);
            }
        }
    }

    public override void Paint(SKCanvas canvas)
    {
        if (Cells is null || ColumnWidths is null || RowHeights is null) return;

        var upperBoundX = Cells.GetUpperBound(0);
        var upperBoundY = Cells.GetUpperBound(1);

        // Cells are visited column by column; span cells return from their own Paint without
        // drawing.
        for (var x = Cells.GetLowerBound(0); x <= upperBoundX; x++)
            for (var y = Cells.GetLowerBound(1); y <= upperBoundY; y++)
                Cells[x, y]
                    .Paint(canvas);
    }
}
