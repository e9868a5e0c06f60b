/*
 * Displays a telemetry value as styled text on the scheme. UpdateText pulls the value string and
 * colour from the analog or accumulator source. Resize builds a RichTextKit text block from the
 * font and style settings, measures it, and moves the anchor point (X, Y) to the block's corner
 * according to alignment and rotation. Paint draws the optional fill and border, then the text,
 * then the analog marks, all in local coordinates starting at 0,0. Paint uses whatever the block
 * held at the last Resize.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;
using SkiaSharp;
using Topten.RichTextKit;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class Text : AnalogElement
{
    /// <summary>
    /// One block is reused for the whole life of the element. Resize clears and refills it, and
    /// Paint draws it.
    /// </summary>
    private readonly TextBlock _textBlock = new();

    /// <summary>
    /// Measured text size in unscaled pixels, rounded up. Only Resize sets these.
    /// </summary>
    private int _width;
    private int _height;
    private Style _textBlockStyle;


    public override int Width
    {
        get { return _width; }
    }


    public override int Height
    {
        get { return _height; }
    }


    public override bool IsRotateEnabled
    {
        get => true;
    }


    public override bool IsMirrorEnabled
    {
        get => false;
    }


    public float FontSize { get; set; }

    public Modus.TextStyles Style { get; set; }
    public Modus.TextAlignment TextAlignment { get; set; }
    public Modus.ExtraHorizontalAlignment HorizontalAlignment { get; set; }
    public Modus.ExtraVerticalAlignment VerticalAlignment { get; set; }


    public override void UpdateText()
    {
        // The analog source wins over the accumulator. With neither source, the text and colour
        // stay as they are.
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
        // FontSize is in points and is converted to pixels. Style flags combine freely: Bold maps
        // to weight 700, otherwise 400.
        _textBlockStyle = new Style()
        {
            FontFamily = FontUtil.DefaultFontFamily,
            FontSize = Util.FontPtToPx(FontSize),
            TextColor = Color,
            FontWeight = Style.HasFlag(Modus.TextStyles.Bold) ? 700 : 400,
            FontItalic = Style.HasFlag(Modus.TextStyles.Italic),
            Underline = Style.HasFlag(Modus.TextStyles.Underline) ? UnderlineStyle.Solid : UnderlineStyle.None,
            StrikeThrough = Style.HasFlag(Modus.TextStyles.StrikeOut) ? StrikeThroughStyle.Solid : StrikeThroughStyle.None
        };

        // Clearing first stops earlier text from piling up on repeated Resize calls.
        _textBlock.Clear();
        _textBlock.AddText(MainText, _textBlockStyle);

        // Any Modus alignment other than Center or Right falls back to Left.
        _textBlock.Alignment = TextAlignment switch
        {
            Modus.TextAlignment.Center => Topten.RichTextKit.TextAlignment.Center,
            Modus.TextAlignment.Right => Topten.RichTextKit.TextAlignment.Right,
            _ => Topten.RichTextKit.TextAlignment.Left
        };

        // For example, a measured size of 40.2 by 13.6 becomes 41 by 14.
        _width = (int)Math.Ceiling(_textBlock.MeasuredWidth);
        _height = (int)Math.Ceiling(_textBlock.MeasuredHeight);

        // The scale affects only the alignment offsets. X2 and Y2 below use the unscaled size.
        var scale = Modus.GetScale(ScalePower);

        var width = _width * scale;
        var height = _height * scale;

        float dx = 0;
        float dy = 0;

        // Pulls the anchor back along the rotated text direction (cos, sin). At angle 0 with a
        // scaled width of 40, Right gives dx = -40 and Center gives -20. Left adds nothing.
        if (HorizontalAlignment == Modus.ExtraHorizontalAlignment.Right)
        {
            dx -= width * MathUtil.Cos(RotateAngle);
            dy -= width * MathUtil.Sin(RotateAngle);
        }
        else if (HorizontalAlignment == Modus.ExtraHorizontalAlignment.Center)
        {
            dx -= width / 2 * MathUtil.Cos(RotateAngle);
            dy -= width / 2 * MathUtil.Sin(RotateAngle);
        }

        // Moves the anchor along the rotated perpendicular (sin, -cos). At angle 0 with a height
        // of 14, Bottom gives dy = -14 and Center gives -7. Top adds nothing.
        if (VerticalAlignment == Modus.ExtraVerticalAlignment.Bottom)
        {
            dx += height * MathUtil.Sin(RotateAngle);
            dy -= height * MathUtil.Cos(RotateAngle);
        }
        else if (VerticalAlignment == Modus.ExtraVerticalAlignment.Center)
        {
            dx += height / 2 * MathUtil.Sin(RotateAngle);
            dy -= height / 2 * MathUtil.Cos(RotateAngle);
        }

        X1 = X + dx;
        Y1 = Y + dy;

        X2 = X1 + _width;
        Y2 = Y1 + _height;

        PrepareBound();
    }


    /// <summary>
    /// Subtracts the padding for the current ScalePower. If that scale is not in the table, the
    /// anchor is left alone. Each call subtracts again.
    /// </summary>
    public void UpdateOffsetForOldModus()
    {
        if (!Modus.OldVersionTextPaddings.TryGetValue(ScalePower, out var offset))
        {
            return;
        }

        X -= offset[0];
        Y -= offset[1];
    }


    public override void Paint(SKCanvas canvas)
    {
        // The fill goes first so the text is drawn over it.
        DrawBorderAndBackground(canvas);

        _textBlock.Paint(canvas);

        DrawAnalogMarks(canvas, X2 - X1, Y2 - Y1);
    }


    private void DrawBorderAndBackground(SKCanvas canvas)
    {
        // SKColors.Empty means no colour is set. One paint is reused, first for the fill and then
        // for the stroke.
        if (BgColor != SKColors.Empty || BorderColor != SKColors.Empty)
        {
            using var paint = new SKPaint();

            if (BgColor != SKColors.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                canvas.DrawRect(0, 0, X2 - X1, Y2 - Y1, paint);
            }

            if (BorderColor != SKColors.Empty)
            {
                paint.Color = BorderColor;
                paint.IsStroke = true;
                canvas.DrawRect(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }
    }
}
