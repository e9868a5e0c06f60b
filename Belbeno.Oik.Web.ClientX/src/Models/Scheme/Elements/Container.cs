/*
 * Draws a closed polygon through the element's relative points. It fills in BgColor, then outlines
 * in Color, skipping either when that colour is Empty; nothing is drawn while IsValid is false.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Container : XyComplexElement
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;

        using var path = new SKPath();
        using var paint = new SKPaint();

        PrepareRelativePath(path);
        // Closing joins the last point back to the first, so the fill and outline form a shape
        // even when the points do not repeat the start.
        path.Close();

        if (BgColor != SKColors.Empty)
        {
            paint.Color = BgColor;
            paint.IsStroke = false;
            canvas.DrawPath(path, paint);
        }
        if (Color != SKColors.Empty)
        {
            paint.Color = Color;
            paint.IsStroke = true;
            canvas.DrawPath(path, paint);
        }
    }
}
