/*
 * Places a scheme element's label and draws it with SkiaSharp. PrepareBound must run before Paint:
 * it measures the text, puts the anchor on the owner's bound, keeps the text box relative to that
 * anchor and works out the turned bound. Paint reuses these stored values, so any change to text,
 * font, position, offset or angle needs PrepareBound again.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// The label of a CIM scheme element: its text at one of nine points of the owner's bound
/// (Position), the text box touching that point with its own point (TextPosition), shifted by the
/// offset and turned about that point; drawn on its background colour when it has one.
/// </summary>
public class ElementLabel
{
    private const float Padding = 1f;

    private SKRect _bound;
    private SKPoint _anchor;
    private SKRect _textRect;

    public Element Owner { get; set; } = null!;
    public string Text { get; set; } = string.Empty;
    public float FontSize { get; set; } = Draw.DefaultFontSize;
    public SKColor Color { get; set; }
    public SKColor BgColor { get; set; }
    public short RotateAngle { get; set; }
    public LabelPosition Position { get; set; } = LabelPosition.TopRight;
    public LabelPosition TextPosition { get; set; } = LabelPosition.TopLeft;
    public float OffsetX { get; set; } = 4f;
    public float OffsetY { get; set; }
    public Draw.TextStyles Style { get; set; }

    public SKRect Bound => _bound;

    private SKPaint CreatePaint() => new()
    {
        IsAntialias = true,
        Color = Color,
        TextSize = Util.FontPtToPx(FontSize),
        Typeface = FontUtil.GetTypeface(Style.HasFlag(Draw.TextStyles.Bold), Style.HasFlag(Draw.TextStyles.Italic)),
    };

    private static (float fx, float fy) Fraction(LabelPosition position)
    {
        // Positions 1 to 9 fill a 3×3 grid row by row, and anything else falls back to index 0,
        // giving (0, 0). For example, index 5 gives (5 % 3 / 2, 5 / 3 / 2) = (1, 0.5).
        var index = (int)position - 1;
        if (index is < 0 or > 8) index = 0;
        return (index % 3 / 2f, index / 3 / 2f);
    }

    public void PrepareBound()
    {
        var owner = Owner.Bound;
        var (ox, oy) = Fraction(Position);
        _anchor = new SKPoint(owner.Left + owner.Width * ox + OffsetX, owner.Top + owner.Height * oy + OffsetY);

        using var paint = CreatePaint();
        var width = paint.MeasureText(Text ?? string.Empty) + 2 * Padding;
        var height = paint.FontSpacing + 2 * Padding;
        var (tx, ty) = Fraction(TextPosition);
        // The text box's own TextPosition point sits at the origin, which is the anchor. For
        // example, width 20 with tx 0.5 gives a left edge of -10.
        _textRect = SKRect.Create(-width * tx, -height * ty, width, height);

        // The bound covers the text box turned about the anchor.
        var rotation = SKMatrix.CreateRotationDegrees(RotateAngle);
        var corners = new[]
        {
            rotation.MapPoint(_textRect.Left, _textRect.Top), rotation.MapPoint(_textRect.Right, _textRect.Top),
            rotation.MapPoint(_textRect.Left, _textRect.Bottom), rotation.MapPoint(_textRect.Right, _textRect.Bottom),
        };
        _bound = new SKRect(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Max(p => p.X), corners.Max(p => p.Y));
        // The corners are turned about the origin, so the anchor shift must come after the min/max
        // step.
        _bound.Offset(_anchor);
    }

    public void Paint(SKCanvas canvas)
    {
        // Empty text draws nothing, though PrepareBound still gives it a padded box.
        if (string.IsNullOrEmpty(Text)) return;

        using var paint = CreatePaint();
        canvas.Save();
        canvas.Translate(_anchor);
        if (RotateAngle != 0) canvas.RotateDegrees(RotateAngle);

        if (BgColor != SKColor.Empty)
        {
            using var bgPaint = new SKPaint { Color = BgColor };
            canvas.DrawRect(_textRect, bgPaint);
        }

        // Ascent is negative, so subtracting it puts the baseline low enough for the glyph tops to
        // start at the box top plus Padding.
        canvas.DrawText(Text, _textRect.Left + Padding, _textRect.Top + Padding - paint.FontMetrics.Ascent, paint);
        canvas.Restore();
    }
}
