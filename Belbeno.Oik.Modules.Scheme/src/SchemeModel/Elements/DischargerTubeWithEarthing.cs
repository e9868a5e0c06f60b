/*
 * Paints the tube discharger with earthing from fixed primitives and reads no device state. It
 * draws two discharger gaps at y -8 and 8, a rectangle with corners -4, 0 and 4, 16, a lead from y
 * 16 to 20, and an earth mark at y 20. Size is 16 by 52; it can be rotated but not mirrored.
 */
using static System.Net.Mime.MediaTypeNames;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Трубчатый разрядник с заземлением
/// </summary>
public class DischargerTubeWithEarthing : Element, IXyElement, IDependableOnTopologyElement
{
    #region Public and private methods

    public override int Width => 16;

    public override int Height => 52;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        // The stroke weight is set once before drawing, so every shape below shares it.
        UpdatePaintWeight(paint);
        Draw.DrawDischargerGap(canvas, 0, -8, paint);
        Draw.DrawDischargerGap(canvas, 0, 8, paint);
        Draw.DrawRectWithCoords(canvas, -4, 0, 4, 16, paint);
        canvas.DrawLine(0, 16, 0, 20, paint);
        Draw.DrawEarth(canvas, 0, 20, paint);
    }

    #endregion
}
