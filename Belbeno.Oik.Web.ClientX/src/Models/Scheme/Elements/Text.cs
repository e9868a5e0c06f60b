/*
 * Renders MainText as a rotatable scheme element and can refresh it from an analog or accumulator
 * telemetry source. UpdateText refreshes the text and colour from that source. Resize rebuilds the
 * RichTextKit block from the current font, style and alignment properties, measures it and places
 * the element's box relative to the anchor X, Y. Paint draws whatever block Resize last laid out,
 * so Resize has to run after any change to text, font or alignment before the change shows.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
using System;
using Topten.RichTextKit;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Text : AnalogElement
{
    private readonly TextBlock _textBlock = new TextBlock();
    private Topten.RichTextKit.Style _textBlockStyle = new Topten.RichTextKit.Style();
    private int _width;
    private int _height;

    public override int Width => _width;

    public override int Height => _height;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public float FontSize { get; set; }

    public Modus.TextStyles Style { get; set; }

    public Modus.TextAlignment TextAlignment { get; set; }

    public Modus.ExtraHorizontalAlignment HorizontalAlignment { get; set; }

    public Modus.ExtraVerticalAlignment VerticalAlignment { get; set; }

    #region User methods

    /// <summary>
    /// MainTmAnalog takes priority: when both sources are set, the accumulator is ignored; when
    /// neither is set, text and colour stay as they are.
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
        // A new style is built each time so that font size, colour and the
        // Bold/Italic/Underline/StrikeOut flags are all re-read; Bold maps to weight 700 and
        // anything else to 400.
        _textBlockStyle = new Topten.RichTextKit.Style()
        {
            FontFamily = FontUtil.DefaultFontFamily,
            FontSize = Util.FontPtToPx(FontSize),
            TextColor = Color,
            FontWeight = Style.HasFlag(Modus.TextStyles.Bold) ? 700 : 400,
            FontItalic = Style.HasFlag(Modus.TextStyles.Italic),
            Underline = Style.HasFlag(Modus.TextStyles.Underline) ? UnderlineStyle.Solid : UnderlineStyle.None,
            StrikeThrough = Style.HasFlag(Modus.TextStyles.StrikeOut) ? StrikeThroughStyle.Solid : StrikeThroughStyle.None,
        };

        // Clearing first keeps the previous text from being appended to.
        _textBlock.Clear();
        _textBlock.AddText(MainText, _textBlockStyle);

        switch (TextAlignment) {
            case Modus.TextAlignment.Center:
                _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Center;
                break;
            case Modus.TextAlignment.Right:
                _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Right;
                break;
            // Any alignment other than Center and Right, including Left, falls back to left.
            default:
                _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Left;
                break;
        }

        // Rounded up so the box never cuts off part of a glyph; these are the unscaled pixel sizes
        // returned by Width and Height.
        _width = (int)Math.Ceiling(_textBlock.MeasuredWidth);
        _height = (int)Math.Ceiling(_textBlock.MeasuredHeight);

        var scale = Modus.GetScale(ScalePower);
        var w = _width * scale;
        var h = _height * scale;
        var dxRotate = 0f;
        var dyRotate = 0f;

        // X, Y is an anchor, not the top-left corner. The offsets move the corner back along the
        // rotated text axes. Example with RotateAngle 0, width 40, scale 1 and Right: dxRotate =
        // -40 and dyRotate = 0, so X1 = X - 40 and the text ends at the anchor.
        if (HorizontalAlignment == Modus.ExtraHorizontalAlignment.Right)
        {
            dxRotate -= w * MathUtil.Cos(RotateAngle);
            dyRotate -= w * MathUtil.Sin(RotateAngle);
        }
        else if (HorizontalAlignment == Modus.ExtraHorizontalAlignment.Center)
        {
            dxRotate -= w / 2f * MathUtil.Cos(RotateAngle);
            dyRotate -= w / 2f * MathUtil.Sin(RotateAngle);
        }

        // Vertical offsets run perpendicular to the text direction, hence sin for x and -cos for
        // y. Example at angle 0 with height 10 and Bottom: dyRotate = -10, so the text's bottom
        // edge sits on Y.
        if (VerticalAlignment == Modus.ExtraVerticalAlignment.Bottom)
        {
            dxRotate += h * MathUtil.Sin(RotateAngle);
            dyRotate -= h * MathUtil.Cos(RotateAngle);
        }
        else if (VerticalAlignment == Modus.ExtraVerticalAlignment.Center)
        {
            dxRotate += h / 2f * MathUtil.Sin(RotateAngle);
            dyRotate -= h / 2f * MathUtil.Cos(RotateAngle);
        }

        X1 = X + dxRotate;
        Y1 = Y + dyRotate;
        X2 = X1 + _width;
        Y2 = Y1 + _height;

        PrepareBound();
    }

    /// <summary>
    /// Shifts the anchor by a padding table keyed on ScalePower; a ScalePower with no entry leaves
    /// X and Y unchanged. Resize reads X and Y, so only a later Resize moves the box.
    /// </summary>
    public void UpdateOffsetForOldModus()
    {
        if (!Modus.OldVersionTextPaddings.TryGetValue(ScalePower, out var padding))
        {
            return;
        }

        X -= padding[0];
        Y -= padding[1];
    }

    /// <summary>
    /// Drawing order gives the layering: background and border first, then text, then marks.
    /// </summary>
    public override void Paint(SKCanvas canvas)
    {
        DrawBorderAndBackground(canvas);
        _textBlock.Paint(canvas);

        DrawAnalogMarks(canvas, X2 - X1, Y2 - Y1); // analog marks must be on top
    }

    private void DrawBorderAndBackground(SKCanvas canvas)
    {
        // Nothing is drawn when both colours are Empty; otherwise the fill and the outline share
        // one paint, each drawn only if its own colour is set, over the same box from (0,0) that
        // the text block paints in.
        if (BgColor == SKColors.Empty && BorderColor == SKColors.Empty)
        {
            return;
        }

        using var rectPaint = new SKPaint();

        // Draw background
        if (BgColor != SKColors.Empty)
        {
            rectPaint.Color = BgColor;
            rectPaint.IsStroke = false;
            canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), rectPaint);
        }

        // Draw border
        if (BorderColor != SKColors.Empty)
        {
            rectPaint.Color = BorderColor;
            rectPaint.IsStroke = true;
            canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), rectPaint);
        }
    }

    #endregion
}
