/*
 * Draws a valve as two triangles that meet at their tips, filling them according to the device
 * state and the valve colour style from the scheme settings. Paint builds a DeviceStatus, maps the
 * style to an off colour and an on colour, and passes both to PaintValve. The fill is drawn first
 * and the stroked outline with device marks is drawn over it.
 */
using AppBaseNs.DataPresentation;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Задвижка.
///
/// Страница 129.
/// </summary>
public class Valve : Element, IXyElement, IDeviceElement
{
    private static readonly SKColor ColorBlack = new(0, 0, 0);
    private static readonly SKColor ColorGreen = new(0, 255, 0);
    private static readonly SKColor ColorRed = new(255, 0, 0);


    public override int Width => 10;
    
    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public byte DefaultState { get; set; }

    /// <summary>
    /// The style is read again on each paint, so a settings change shows up on the next redraw.
    /// </summary>
    public override void Paint(SKCanvas canvas) => PaintCertainStyle(canvas, Scene.SchemeSettings.SchemeValveStyle);
    
    private void PaintCertainStyle(SKCanvas canvas, SettingsSchemeValveStyle style)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);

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

            default:
                // Styles without their own case pass SKColor.Empty as the off colour, so an off
                // valve gets no fill and shows only its outline; when on, it is filled with the
                // same colour as its outline.
                PaintValve(canvas, deviceStatus, SKColor.Empty, Draw.ColorProcessDevice);
                break;
        }
    }

    private void PaintValve(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        // The offsets are half of the 10 by 16 box, and they are swapped when IsNotPerpendicular
        // is false. Example: not perpendicular gives 5 and 8, otherwise 8 and 5.
        float offsetX = IsNotPerpendicular ? 5f : 8f;
        float offsetY = IsNotPerpendicular ? 8f : 5f;

        using var paint = new SKPaint();

        paint.IsStroke = false;

        // The states are checked in priority order: unreliable, then intermediate, malfunction,
        // on, and off. Only the first one that matches decides the fill.
        if (deviceStatus.IsUnreliable)
        {
            // Draws unreliable mark.
            if (IsNotPerpendicular) 
                DrawUnreliableMark(canvas, deviceStatus, 5, 0, 5);
            else
                DrawUnreliableMark(canvas, deviceStatus, 0, -5, 5);

            paint.Color = Draw.ColorUnreliable;
            // An unreliable valve is filled with the unreliable colour whatever the style.
            DrawOutline();
        }
        else if (deviceStatus.IsIntermediate)
        {
            // Draws top half of valve with "on" color and bottom half with "off" color.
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
            // Draws failure mark.
            DrawFailureMark(canvas, -offsetX, offsetY, offsetX, -offsetY);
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
        // The outline is always stroked last in the device colour, on top of any fill.
        paint.Color = Draw.ColorProcessDevice;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        DrawOutline();

        // The device marks use the same swapped offsets, placed at the positive X and negative Y
        // corner.
        DrawDeviceMarks(canvas, deviceStatus, offsetX, offsetY, offsetX, -offsetY);
        return;

        void DrawOutline()
        {
            using var path = new SKPath();

            // The path crosses itself at the origin, so its two triangles meet at (0,0). This
            // matches the half outlines below, which split the shape at that point.
            path.MoveTo(-5, -8);
            path.LineTo(5, 8);
            path.LineTo(-5, 8);
            path.LineTo(5, -8);
            path.Close();

            canvas.DrawPath(path, paint);
        }

        void DrawFirstHalfOutline()
        {
            using var path = new SKPath();

            path.MoveTo(-5, -8);
            path.LineTo(0, 0);
            path.LineTo(5, -8);
            path.Close();

            canvas.DrawPath(path, paint);
        }

        void DrawSecondHalfOutline()
        {
            using var path = new SKPath();

            path.MoveTo(-5, 8);
            path.LineTo(0, 0);
            path.LineTo(5, 8);
            path.Close();

            canvas.DrawPath(path, paint);
        }
    }
}
