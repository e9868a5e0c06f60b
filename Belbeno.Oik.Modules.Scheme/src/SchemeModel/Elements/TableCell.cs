/*
 * Lays out and draws one cell of a Table. Resize computes the cell rectangle from the table's
 * widths and heights, builds a RichTextKit style, wraps the text to the cell width and stores
 * where to draw it. Paint then uses only those stored values together with the table's background
 * and border colours.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;
using Topten.RichTextKit;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Ячейка таблицы
    /// </summary>
    public class TableCell
    {
        #region Properties

        public string Text { get; set; }

        public bool IsSpanCell { get; set; }

        public byte RowSpan { get; set; }

        public byte ColumnSpan { get; set; }

        public SKColor Color { get; set; }

        public SKColor BgColor { get; set; }

        public float FontSize { get; set; }

        public Modus.TextStyles Style { get; set; }

        public Modus.TextAlignment Alignment { get; set; }

        public Modus.TextVerticalAlignment VerticalAlignment { get; set; }

        public Table Table { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// The same TextBlock is reused across Resize calls, so Clear runs before AddText to keep
        /// old text from piling up.
        /// </summary>
        private readonly TextBlock _textBlock = new TextBlock();
        /// <summary>
        /// Cell rectangle in table coordinates, set by Resize; until then every value is zero.
        /// </summary>
        private float _cellX1;
        private float _cellY1;
        private float _cellX2;
        private float _cellY2;
        /// <summary>
        /// Top-left origin for painting the text block, derived from the alignment.
        /// </summary>
        private float _textX1;
        private float _textY1;

        private Style _textBlockStyle;

        #endregion

        #region Methods

        /// <summary>
        /// Must run after ColumnWidths and RowHeights are set and before Paint. The first argument
        /// indexes ColumnWidths and the second indexes RowHeights.
        /// </summary>
        public void Resize(int column, int row)
        {
            (_cellX1, _cellY1, _cellX2, _cellY2) = GetCoords(column, row, ColumnSpan, RowSpan);
            // A zero cell Color falls back to the table's Color.
            var fontColor = Color != 0 ? Color : Table.Color;
            _textBlockStyle = new Style
            {
                FontFamily = FontUtil.DefaultFontFamily,
                FontSize = Util.FontPtToPx(FontSize),
                TextColor = fontColor,
                FontWeight = Style.HasFlag(Modus.TextStyles.Bold) ? 700 : 400,
                FontItalic = Style.HasFlag(Modus.TextStyles.Italic),
                Underline = Style.HasFlag(Modus.TextStyles.Underline) ? UnderlineStyle.Solid : UnderlineStyle.None,
                StrikeThrough = Style.HasFlag(Modus.TextStyles.StrikeOut) ? StrikeThroughStyle.Solid : StrikeThroughStyle.None,
            };
            // The wrapping width equals the cell width, so alignment takes place inside the cell.
            _textBlock.MaxWidth = _cellX2 - _cellX1;
            _textBlock.Clear();
            _textBlock.AddText(Text, _textBlockStyle);
            switch (Alignment)
            {
                case Modus.TextAlignment.Center:
                    // Center and right alignment work within MaxWidth, so the block starts at the
                    // cell's left edge. The right case shifts it 2 units left to leave a margin on
                    // the right, and the default case insets the text 2 units from the left.
                    _textX1 = _cellX1;
                    _textBlock.Alignment = TextAlignment.Center;
                    break;
                case Modus.TextAlignment.Right:
                    _textX1 = _cellX1 - 2f;
                    _textBlock.Alignment = TextAlignment.Right;
                    break;
                default:
                    _textX1 = _cellX1 + 2f;
                    _textBlock.Alignment = TextAlignment.Auto;
                    break;
            }
            switch (VerticalAlignment)
            {
                case Modus.TextVerticalAlignment.Center:
                    // Example: for a cell from y = 20 to 40 with text 10 high, the result is 30 -
                    // 5 = 25.
                    _textY1 = (_cellY1 + _cellY2) / 2f - _textBlock.MeasuredHeight / 2f;
                    break;
                case Modus.TextVerticalAlignment.Bottom:
                    _textY1 = _cellY2 - _textBlock.MeasuredHeight;
                    break;
                default:
                    _textY1 = _cellY1;
                    break;
            }
        }

        public void Paint(SKCanvas canvas)
        {
            // A cell flagged IsSpanCell draws nothing at all: no background, no border and no
            // text.
            if (IsSpanCell) return;
            var bgColor = BgColor != 0
                ? BgColor
                : Table.BgColor;
            var borderColor = Table.BorderColor;
            if (bgColor != 0 || borderColor != 0)
            {
                using (var paint = new SKPaint())
                {
                    if (bgColor != 0)
                    {
                        // The fill goes first and the border second, so the border stays visible.
                        paint.IsStroke = false;
                        paint.Color = bgColor;
                        Draw.DrawRectWithCoords(canvas, _cellX1, _cellY1, _cellX2, _cellY2, paint);
                    }
                    if (borderColor != 0)
                    {
                        paint.IsStroke = true;
                        paint.Color = borderColor;
                        Draw.DrawRectWithCoords(canvas, _cellX1, _cellY1, _cellX2, _cellY2, paint);
                    }
                }
            }
            _textBlock.Paint(canvas, new SKPoint(_textX1, _textY1));
        }

        /// <summary>
        /// Adds up the widths of all columns before the cell to get x1, then adds the cell's own
        /// width and the widths of the next span-1 columns to get x2; rows work the same way.
        /// Example: with widths [10, 20, 30], column 1 and span 2 give x1 = 10 and x2 = 60. A span
        /// of 0 or 1 covers one column either way, and a span that runs past the end throws when
        /// the list is indexed.
        /// </summary>
        private (float x1, float y1, float x2, float y2) GetCoords(int cellColumn, int cellRow, int cellColumnSpan, int cellRowSpan)
        {
            float x1 = 0, x2, y1, y2;
            for (int i = 0; i < cellColumn; i++)
            {
                x1 += Table.ColumnWidths[i];
            }
            x2 = x1 + Table.ColumnWidths[cellColumn];
            for (int i = cellColumn + 1; i < cellColumn + cellColumnSpan; i++)
            {
                x2 += Table.ColumnWidths[i];
            }
            y1 = 0;
            for (int i = 0; i < cellRow; i++)
            {
                y1 += Table.RowHeights[i];
            }
            y2 = y1 + Table.RowHeights[cellRow];
            for (int i = cellRow + 1; i < cellRow + cellRowSpan; i++)
            {
                y2 += Table.RowHeights[i];
            }
            return (x1, y1, x2, y2);
        }

        #endregion
    }
}
