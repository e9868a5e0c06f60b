/*
 * Lays out and draws one table cell. Resize computes the cell rectangle from the owning table's
 * column widths and row heights, fills a RichTextKit text block using the cell's font size, style
 * flags and alignment, and caches where the text starts. Paint then fills the background, strokes
 * the border and draws the cached text. A zero cell color or background falls back to the table's.
 * Table must be set before either call, and Paint draws what the last Resize computed.
 */
using Belbeno.Oik.Web.ClientX.Util;

using SkiaSharp;

using Topten.RichTextKit;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class TableCell
{
    private readonly TextBlock _textBlock = new();
    /// <summary>
    /// The style is rebuilt on each Resize from FontSize, Style and the resolved color.
    /// </summary>
    private Style _textBlockStyle = new();

    /// <summary>
    /// The cell rectangle in table-local units, spans included; set by Resize and read by Paint.
    /// </summary>
    private float _cellX1;
    private float _cellY1;
    private float _cellX2;
    private float _cellY2;

    /// <summary>
    /// The point where the text block is painted.
    /// </summary>
    private float _textX1;
    private float _textY1;

    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Paint draws nothing for a cell with this flag, but Resize still lays it out.
    /// </summary>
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

    public void Resize(int column, int row)
    {
        (_cellX1, _cellY1, _cellX2, _cellY2) = GetCoords(column, row, ColumnSpan, RowSpan);

        var color = Color != 0 ? Color : Table.Color;

        _textBlockStyle = new Style
        {
            FontFamily = FontUtil.DefaultFontFamily,
            FontSize = Util.FontPtToPx(FontSize),
            TextColor = color,
            FontWeight = Style.HasFlag(Modus.TextStyles.Bold) ? 700 : 400,
            FontItalic = Style.HasFlag(Modus.TextStyles.Italic),
            Underline = Style.HasFlag(Modus.TextStyles.Underline) ? UnderlineStyle.Solid : UnderlineStyle.None,
            StrikeThrough = Style.HasFlag(Modus.TextStyles.StrikeOut) ? StrikeThroughStyle.Solid : StrikeThroughStyle.None
        };

        // The wrapping width equals the cell width, so text in a spanned cell wraps across the
        // whole span.
        _textBlock.MaxWidth = _cellX2 - _cellX1;

        // Clearing first keeps repeated Resize calls from appending the same text again.
        _textBlock.Clear();
        _textBlock.AddText(Text, _textBlockStyle);

        switch (Alignment)
        {
            case Modus.TextAlignment.Center:
                _textX1 = _cellX1;
                _textBlock.Alignment = TextAlignment.Center;
                break;

            case Modus.TextAlignment.Right:
                // Right alignment moves the block 2 units left and the default moves it 2 units
                // right, which keeps text off the border. Centered text uses the cell edge as it
                // is.
                _textX1 = _cellX1 - 2;
                _textBlock.Alignment = TextAlignment.Right;
                break;

            default:
                _textX1 = _cellX1 + 2;
                _textBlock.Alignment = TextAlignment.Auto;
                break;
        }

        switch (VerticalAlignment)
        {
            case Modus.TextVerticalAlignment.Center:
                // For example, a cell from y = 0 to 20 with text measured 12 high starts the text
                // at 10 - 6 = 4.
                _textY1 = (_cellY1 + _cellY2) / 2 - _textBlock.MeasuredHeight / 2;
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
        if (IsSpanCell)
            return;

        var bgColor = BgColor != 0 ? BgColor : Table.BgColor;
        var borderColor = Table.BorderColor;

        // The paint is created only if some layer is visible; the text is painted either way.
        if (bgColor != 0 || borderColor != 0)
        {
            using var paint = new SKPaint();

            if (bgColor != 0)
            {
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

        _textBlock.Paint(canvas, new SKPoint(_textX1, _textY1));
    }

    private (float cellX1, float cellY1, float cellX2, float cellY2) GetCoords(
        int cellColumn,
        int cellRow,
        int cellColumnSpan,
        int cellRowSpan)
    {
        // The left edge is the sum of the widths before cellColumn, and the span's widths are then
        // added for the right edge. For example, widths [10, 20, 30] with column 1 and span 2 give
        // X1 = 10 and X2 = 60. A span of 0 or 1 covers only the cell's own column.
        float X1 = 0;

        for (var i = 0; i < cellColumn; i++) X1 += Table.ColumnWidths[i];

        var X2 = X1 + Table.ColumnWidths[cellColumn];

        for (var i = cellColumn + 1; i <= cellColumn + cellColumnSpan - 1; i++) X2 += Table.ColumnWidths[i];


        // Rows are summed the same way from RowHeights, so the indices must stay within the list.
        float Y1 = 0;

        for (var i = 0; i < cellRow; i++) Y1 += Table.RowHeights[i];

        var Y2 = Y1 + Table.RowHeights[cellRow];

        for (var i = cellRow + 1; i <= cellRow + cellRowSpan - 1; i++) Y2 += Table.RowHeights[i];


        return (X1, Y1, X2, Y2);
    }
}
