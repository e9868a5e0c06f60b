/*
 * Draws a drawout fuse by painting a temporary fuse turned 90 degrees so that it stands upright,
 * then adding stems and drawout contact marks above and below it. Both paint modes draw the same
 * picture.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimDrawoutFuse : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    /// <summary>
    /// Matches the fuse's horizontal half-width of 18; after the 90-degree turn it becomes the
    /// vertical half-extent where the stems begin.
    /// </summary>
    private const float FuseRadius = 18f;
    private const float HeightRadius = 32f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimFuse;

    public bool IsNormalOpen { get; set; }
        

    /// <summary>
    /// Twice the fuse's half-height of 7, which lies horizontally after the rotation.
    /// </summary>
    public override int Width => 14;

    public override int Height => 64;

    public override void Paint(SKCanvas canvas)
    {
        PaintSimple(canvas);
    }

    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        PaintFuse(canvas);

        canvas.DrawLine(0, -FuseRadius, 0, -24, paint);

        Draw.DrawDrawoutContactUp(canvas, 0, -32, paint);

        canvas.DrawLine(0, FuseRadius, 0, 24, paint);

        Draw.DrawDrawoutContactDown(canvas, 0, HeightRadius, paint);
    }
        
    private void PaintFuse(SKCanvas canvas)
    {
        var cimFuse = new CimFuse
        {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            IsNormalOpen = IsNormalOpen
        };

        // Save and Restore confine the rotation to the fuse, so the stems and contacts that follow
        // are drawn in the unrotated frame.
        canvas.Save();
        canvas.RotateDegrees(90);
        cimFuse.Paint(canvas);
        canvas.Restore();
    }
}
