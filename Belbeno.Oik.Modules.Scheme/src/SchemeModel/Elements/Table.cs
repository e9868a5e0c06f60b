/*
 * Holds a grid of TableCell objects that share the table's column widths and row heights. Resize
 * has to run before Paint, because each cell computes and stores its rectangle and text layout
 * there and Paint only draws what was stored. Both methods do nothing while Cells, ColumnWidths or
 * RowHeights is null.
 */
using System.Collections.Generic;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;
using Topten.RichTextKit;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Таблица
    /// </summary>
    public class Table : Element, IResizableElement
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public Modus.TextAlignment TextAlignment { get; set; }

        public Modus.TextVerticalAlignment TextVerticalAlignment { get; set; }

        public List<int> ColumnWidths { get; set; }

        public List<int> RowHeights { get; set; }

        public TableCell[,] Cells { get; set; }

        #endregion

        #region IResizableElement Members

        public void Resize()
        {
            if (Cells == null || ColumnWidths == null || RowHeights == null) return;
            for (int r = 0; r < Cells.GetLength(0); r++)
            {
                for (int c = 0; c < Cells.GetLength(1); c++)
                {
                    Cells[r, c].Resize(r, c);
                }
            }
        }

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            if (Cells == null || ColumnWidths == null || RowHeights == null) return;
            // A foreach over a two-dimensional array visits every element, with the last index
            // changing fastest; span cells skip their own drawing.
            foreach (var cell in Cells)
            {
                cell.Paint(canvas);
            }
        }

        #endregion
    }
}
