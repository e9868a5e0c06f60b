/*
 * Paints the valve discharger from fixed primitives and reads no device state. It draws one
 * discharger gap at y -8, a rectangle from -4, 0 to 4, 12 crossed at y 4 and 8, and a lead from y
 * 12 to 16. Size is 8 by 32; it can be rotated but not mirrored.
 */
using static System.Net.Mime.MediaTypeNames;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;


namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Магнитный разрядник
/// </summary>
public class DischargerValve : Element, IXyElement, IDependableOnTopologyElement
{
    #region Public and private methods

    public override int Width => 8;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        Draw.DrawDischargerGap(canvas, 0, -8, paint);
        Draw.DrawRectWithCoords(canvas, -4, 0, 4, 12, paint);
        // The two crossbars split the 12-unit-high rectangle into three equal bands of 4.
        canvas.DrawLine(-4, 4, 4, 4, paint);
        canvas.DrawLine(-4, 8, 4, 8, paint);
        canvas.DrawLine(0, 12, 0, 16, paint);
    }

    #endregion
}
