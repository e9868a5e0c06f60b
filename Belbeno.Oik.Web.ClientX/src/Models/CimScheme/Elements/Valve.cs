/*
 * Draws a valve arrester as two triangles meeting at the origin, an hourglass 10 wide and 16 tall,
 * filled according to device status and a color scheme chosen in the scene settings. Paint maps
 * the configured style to a pair of off and on fill colors. PaintValve then builds the
 * DeviceStatus, fills the shape, strokes the outline in the process-device color and adds the
 * device marks. The local helpers share one paint object, so each fill sets its color just before
 * drawing.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
///     Вентильный разрядник
/// </summary>
public class Valve : Element, IXyElement, IDeviceElement
{
    /// <summary>
    /// Fixed fill colors for the selectable valve styles.
    /// </summary>
    private static readonly SKColor ColorBlack = new(0x00, 0x00, 0x00);
    private static readonly SKColor ColorGreen = new(0x00, 0xFF, 0x00);
    private static readonly SKColor ColorRed = new(0xFF, 0x00, 0x00);

    public override int Width => 10;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
       PaintCertainStyle(canvas, Scene.SchemeSettings.SchemeValveStyle);
    }

    private void PaintCertainStyle(SKCanvas canvas, SettingsSchemeValveStyle style)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

        switch (style)
        {
            case SettingsSchemeValveStyle.BlackGreen:
                PaintValve(canvas, deviceStatus, ColorBlack, ColorGreen);

                break;

            case SettingsSchemeValveStyle.RedGreen:
                PaintValve(canvas, deviceStatus, ColorRed, ColorGreen);

                break;
            case SettingsSchemeValveStyle.GreenRed:
                PaintValve(canvas, deviceStatus, ColorGreen, ColorRed);

                break;
            // Any other style fills only the on state, because SKColor.Empty as the off color
            // makes the off fill get skipped.
            default:
                PaintValve(canvas, deviceStatus, SKColor.Empty, Draw.ColorProcessDevice);

                break;
        }
    }

    private void PaintValve(SKCanvas canvas, DeviceStatus deviceStatus,
        SKColor bgColorOff, SKColor bgColorOn)
    {
        // Mark offsets swap with orientation: non-perpendicular gives 5 and 8, otherwise 8 and 5,
        // and they feed both the failure and the device marks.
        var markX1 = IsNotPerpendicular ? 5 : 8;
        var markX2 = IsNotPerpendicular ? 8 : 5;

        using (var paint = new SKPaint())
        {
            paint.IsStroke = false;

            //  фон

            if (deviceStatus.IsUnreliable)
            {
                if (IsNotPerpendicular)
                {
                    DrawUnreliableMark(canvas, deviceStatus, 5, 0, 5);
                }
                else
                {
                    DrawUnreliableMark(canvas, deviceStatus, 0, -5, 5);
                }

                paint.Color = Draw.ColorUnreliable;

                DrawOutline();
            }
            else if (deviceStatus.IsIntermediate)
            {
                // Intermediate fills the top triangle with the on color and the bottom one with
                // the off color, and each fill is skipped when its color is empty.
                if (bgColorOn != SKColor.Empty)
                {
                    paint.Color = bgColorOn;

                    DrawFirstHalfOutline();
                }

                if (bgColorOff != SKColor.Empty)
                {
                    paint.Color = bgColorOff;

                    DrawSecondHalfOutline();
                }
            }
            else if (deviceStatus.IsMalfunction)
            {
                // Malfunction adds only a failure mark and no fill.
                DrawFailureMark(canvas, -markX1, markX2, markX1, -markX2);
            }
            else if (deviceStatus.IsOn)
            {
                if (bgColorOn != SKColor.Empty)
                {
                    paint.Color = bgColorOn;

                    DrawOutline();
                }
            }
            else
            {
                if (bgColorOff != SKColor.Empty)
                {
                    paint.Color = bgColorOff;

                    DrawOutline();
                }
            }

            // The outline is stroked after every state's fill so it stays visible on top of the
            // fill.
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            DrawOutline();

            DrawDeviceMarks(canvas, deviceStatus, markX1, markX2, markX1, -markX2);

            return;

            // The four points cross at the origin, giving two triangles, so filling this path
            // fills both halves and stroking it draws the full outline.
            void DrawOutline()
            {
                using (var path = new SKPath())
                {
                    path.MoveTo(-5, -8);
                    path.LineTo(5, 8);
                    path.LineTo(-5, 8);
                    path.LineTo(5, -8);

                    path.Close();

                    canvas.DrawPath(path, paint);
                }
            }

            void DrawFirstHalfOutline()
            {
                using (var path = new SKPath())
                {
                    path.MoveTo(-5, -8);
                    path.LineTo(0, 0);
                    path.LineTo(5, -8);

                    path.Close();

                    canvas.DrawPath(path, paint);
                }
            }

            void DrawSecondHalfOutline()
            {
                using (var path = new SKPath())
                {
                    path.MoveTo(-5, 8);
                    path.LineTo(0, 0);
                    path.LineTo(5, 8);

                    path.Close();

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
