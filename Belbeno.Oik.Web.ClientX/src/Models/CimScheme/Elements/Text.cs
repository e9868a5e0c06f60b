/*
 * Renders a text label whose content comes from a bound analog or accumulator value and whose size
 * is measured rather than fixed. UpdateText refreshes the string and color. Resize rebuilds the
 * RichTextKit style and text block from FontSize, the Style flags and the alignment, then measures
 * the block to set Width, Height and the X1..Y2 bounds. Paint draws whatever block and bounds the
 * last Resize produced.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
using Topten.RichTextKit;
using static Belbeno.Oik.Web.ClientX.Util.FontUtil;

using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
///     Надпись
/// </summary>
public class Text : AnalogElement
{
    /// <summary>
    /// Reused across Resize calls: it is cleared and refilled rather than recreated.
    /// </summary>
    private readonly TextBlock _textBlock = new();
    private Style _textBlockStyle = new();
    private int _width;
    private int _height;

    public override int Width => _width;

    public override int Height => _height;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public float FontSize { get; set; }

    public Draw.TextStyles Style { get; set; }

    public Draw.TextAlignment TextAlignment { get; set; }

    /// <summary>
    /// Analog takes precedence over accumulator, and with neither bound the text and color stay as
    /// they are.
    /// </summary>
    public override void UpdateText()
    {
        if (MainTmAnalog != null)
        {
            UpdateTextIfChanged(MainTmAnalog.ValueWithUnitString);
            UpdateColorBasedOnAnalog();
        }
        else if (MainTmAccum != null)
        {
            UpdateTextIfChanged(MainTmAccum.ValueWithUnitString);
            UpdateColorBasedOnAccum();
        }
    }

    public override void Resize()
    {
        _textBlockStyle = new Style
        {
            FontFamily = DefaultFontFamily,
            FontSize = FontPtToPx(FontSize),
            TextColor = Color,
            FontWeight = Style.HasFlag(Draw.TextStyles.Bold) ? 700 : 400,
            FontItalic = Style.HasFlag(Draw.TextStyles.Italic),
            Underline = Style.HasFlag(Draw.TextStyles.Underline) ? UnderlineStyle.Solid : UnderlineStyle.None,
            StrikeThrough = Style.HasFlag(Draw.TextStyles.StrikeOut) ? StrikeThroughStyle.Solid : StrikeThroughStyle.None
        };

        // Clearing first ensures the block holds only the current MainText with the new style.
        _textBlock.Clear();
        _textBlock.AddText(MainText, _textBlockStyle);

        switch (TextAlignment)
        {
            case Draw.TextAlignment.Center:
                _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Center;
                break;
            case Draw.TextAlignment.Right:
                _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Right;
                break;
            default:
                _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Left;
                break;
        }

        // Measured sizes are rounded up, so 10.2 by 14.0 becomes 11 by 14.
        _width = (int)Math.Ceiling(_textBlock.MeasuredWidth);
        _height = (int)Math.Ceiling(_textBlock.MeasuredHeight);

        // Bounds start at the anchor point and extend right and down by the measured size before
        // PrepareBound uses them.
        X1 = X;
        Y1 = Y;
        X2 = X1 + _width;
        Y2 = Y1 + _height;

        PrepareBound();
    }

    public override void Paint(SKCanvas canvas)
    {
        DrawBorderAndBackground(canvas);

        _textBlock.Paint(canvas);

        // Analog marks get the bound width and height, which match the measured text box.
        DrawAnalogMarks(canvas, X2 - X1, Y2 - Y1);
    }
    
    /// <summary>
    /// The background is filled before the border is stroked, and both cover the same box from the
    /// origin to the measured size.
    /// </summary>
    private void DrawBorderAndBackground(SKCanvas canvas)
    {
        if (BgColor != SKColor.Empty || BorderColor != SKColor.Empty)
        {
            using (var paint = new SKPaint())
            {
                if (BgColor != SKColor.Empty)
                {
                    paint.Color = BgColor;
                    paint.IsStroke = false;

                    canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), paint);
                }

                if (BorderColor != SKColor.Empty)
                {
                    paint.Color = BorderColor;
                    paint.IsStroke = true;

                    canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), paint);
                }
            }
        }
    }
}
