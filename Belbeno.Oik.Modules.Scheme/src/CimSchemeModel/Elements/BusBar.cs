/*
 * Draws a bus bar as a stroked path built from its own points. It then marks each connection point
 * in PointsOnBusBar according to the scheme's point style setting. Width, height, rotation and
 * mirroring are fixed off because the geometry comes from the path.
 */
using System.Collections.Generic;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
public class BusBar : XyComplexElement, IDependableOnTopologyElement
{
    public List<Xy> PointsOnBusBar { get; } = [];
    public override int Width { get; } = 0;
    public override int Height { get; } = 0;
    public override bool IsRotateEnabled { get; } = false;
    public override bool IsMirrorEnabled { get; } = false;

    public override void Paint(SKCanvas canvas)
    {
        // An invalid bar draws nothing, not even the line.
        if (!IsValid) return;

        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.IsStroke = true;
        paint.Color = Color;
        UpdatePaintWeight(paint);
        PrepareRelativePath(path);
        canvas.DrawPath(path, paint);

        if (PointsOnBusBar.Count == 0) return;

        // False punches background-coloured dots into the bar with radius (w-1)/2, so a weight of
        // 5 gives a radius of 2.
        if (Scene!.SchemeSettings.SchemePointBusBarStyle == AppBaseNs.DataPresentation.SettingsSchemePointBusBarStyle.False)
        {
            float weightDraw = (Scene.SchemeSettings.SchemeBusBarWeight - 1) / 2f;
            using var p = new SKPaint();
            p.Color = Scene.BgColor;
            p.IsStroke = false;
            foreach (var point in PointsOnBusBar)
            {
                canvas.DrawCircle(point.X, point.Y, weightDraw, p);
            }
        }
        else
        {
            // Otherwise each point becomes a ring: an element-coloured disc of radius (w+2)/2 is
            // cleared down to radius w/2. A weight of 4 gives 3 and 2, which leaves a one-unit
            // ring.
            float weightDraw = (Scene.SchemeSettings.SchemeBusBarWeight + 2) / 2f;
            float weightClear = Scene.SchemeSettings.SchemeBusBarWeight / 2f;
            using var p = new SKPaint();
            p.IsStroke = false;
            foreach (var point in PointsOnBusBar)
            {
                p.Color = Color;
                canvas.DrawCircle(point.X, point.Y, weightDraw, p);
                p.Color = Scene.BgColor;
                canvas.DrawCircle(point.X, point.Y, weightClear, p);
            }
        }
    }
}
