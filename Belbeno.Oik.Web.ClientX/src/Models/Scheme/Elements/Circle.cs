/*
 * Draws an ellipse inside the rectangle from (0,0) to (X2-X1, Y2-Y1). It fills in BgColor first,
 * then outlines in Color on top; either step is skipped when its colour is Empty.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Circle : Element
{
    public byte Weight { get; set; }
    public Modus.LineStyle Style { get; set; }

    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        if (BgColor != SKColors.Empty)
        {
            paint.Color = BgColor;
            paint.IsStroke = false;
            canvas.DrawOval(Util.Rect(0, 0, X2 - X1, Y2 - Y1), paint);
        }
        if (Color != SKColors.Empty)
        {
            paint.Color = Color;
            paint.IsStroke = true;
            // Stroke width and dash pattern both use Weight times the scheme's current scale, so
            // the outline follows that scale.
            Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
            Draw.SetPathEffect(paint, Style, Weight * Scene.SchemeCurrentScale);
            canvas.DrawOval(Util.Rect(0, 0, X2 - X1, Y2 - Y1), paint);
        }
    }
}
