/*
 * Paints a double-pole switch whose blade follows a DeviceStatus built from the scene, main
 * telemetry status, bindings and DefaultState. Three contact circles are always drawn first. Then
 * exactly one status mark is drawn, and the device marks are added last at the corners.
 */
using static System.Net.Mime.MediaTypeNames;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;


namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Двухполюсный выключатель
/// </summary>
public class DoublePoleSwitch : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    #region Properties, indexers

    /// <summary>
    /// Fallback state handed to DeviceStatus; it is 0 unless set.
    /// </summary>
    public byte DefaultState { get; set; } = 0;

    #endregion

    #region Public and private methods

    public override int Width => 24;

    public override int Height => 24;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => true;


    public override void Paint(SKCanvas canvas)
    {
        // The last argument is false here, while the drawout elements in this document pass true.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        canvas.DrawCircle(0, 8, 2, paint);
        canvas.DrawCircle(-8, -8, 2, paint);
        canvas.DrawCircle(8, -8, 2, paint);
        // Order sets priority: an unreliable status hides every other mark, and on or off is drawn
        // only when no earlier flag is set. On tilts the blade from 1, 6 to 7, -6, toward the
        // circle at 8, -8; off mirrors it toward -8, -8.
        if (status.IsUnreliable)
            DrawUnreliableMark(canvas, status, 0, 0, 6);
        else if (status.IsIntermediate)
            canvas.DrawLine(0, 6, 0, -6, paint);
        else if (status.IsMalfunction)
            DrawFailureMark(canvas, -8, 8, 8, -8);
        else if (status.IsOn)
            canvas.DrawLine(1, 6, 7, -6, paint);
        else
            canvas.DrawLine(-1, 6, -7, -6, paint);
        DrawDeviceMarks(canvas, status, 8, 8, 8, -8);
    }

    #endregion
}
