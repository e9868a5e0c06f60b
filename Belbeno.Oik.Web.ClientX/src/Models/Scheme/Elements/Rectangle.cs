/*
 * Draws a backing rectangle from the local origin to the element's extent (X2 - X1, Y2 - Y1). The
 * background fill is drawn first, then the border in the line color with the given weight and line
 * style. A zero color skips its layer.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Подложка: прямоугольник с рамкой и фоном
/// </summary>
public class Rectangle : Element
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public byte Weight { get; set; }

    public Modus.LineStyle Style { get; set; }


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();

        if (BgColor != 0)
        {
            paint.Color = BgColor;
            paint.IsStroke = false;
            Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
        }

        if (Color != 0)
        {
            paint.Color = Color;
            paint.IsStroke = true;
            // Weight is passed both unscaled and multiplied by the current scheme scale, and the
            // dash pattern is scaled the same way.
            Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
            Draw.SetPathEffect(paint, Style, Weight * Scene.SchemeCurrentScale);
            Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
        }
    }
}
