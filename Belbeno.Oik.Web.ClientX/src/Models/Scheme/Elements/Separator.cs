/*
 * Draws a disconnector by first painting a temporary Disconnector built from this element's
 * colors, state, rotation, scale and bindings, then overlaying a small state mark. The shape of
 * the mark depends on the disconnector style. Regime elements take the style from the regime
 * setting and other elements from the ordinary setting. The knife-circle styles and the plain
 * knife style each get their own mark, while the cylinder style and any other value add none. The
 * state for the mark is computed here from the same scene, telemetry status, bindings and default
 * state that the inner disconnector receives.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разъединитель
/// </summary>
public class Separator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 12;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    /// <summary>
    /// This value is forwarded both to the inner Disconnector and to DeviceStatus, so both work
    /// from the same default.
    /// </summary>
    public byte DefaultState { get; set; } = 0;

    public override void Paint(SKCanvas canvas)
    {
        PaintCertainStyle(canvas, DetectStyle());
    }

    /// <summary>
    /// The style is taken as a parameter instead of being read here; Paint passes DetectStyle().
    /// </summary>
    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
    {
        var disconnector = new Disconnector
        {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };

        // Bindings are added one by one, so the inner disconnector computes its status from the
        // same bindings as this element.
        Bindings.ForEach(b => disconnector.AddBinding(b));

        disconnector.PaintCertainStyle(canvas, style);

        DeviceStatus deviceStatus = new(Scene, MainTmStatus, Bindings, DefaultState);

        switch (style)
        {
            case SettingsSchemeDisconnectorStyle.KnifeCircle:
            case SettingsSchemeDisconnectorStyle.KnifeTwoCircles:
                PaintKnifeCircleStyle(canvas, deviceStatus);
                break;

            case SettingsSchemeDisconnectorStyle.Knife:
                PaintDefaultStyle(canvas, deviceStatus);
                break;

            // The cylinder style and unknown values leave only the inner disconnector's drawing.
            case SettingsSchemeDisconnectorStyle.CylinderGreenRed:
            default:
                break;
        }
    }

    private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();

        paint.Color = Color;

        // Branch order sets priority. An unreliable state draws no mark, then come intermediate,
        // malfunction, on, and finally off.
        if (deviceStatus.IsUnreliable)
            return;

        if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            // The net turn is -RotateAngle + 45 degrees; for example, RotateAngle 90 turns the
            // canvas by -45. Save and Restore keep the turn local to this mark.
            canvas.RotateDegrees(-RotateAngle + 45);
            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle + 45);

            // The malfunction mark is the same rectangle as the intermediate mark, but filled in
            // the failure color instead of the element color.
            using var paintFailure = new SKPaint();

            paintFailure.Color = Draw.ColorFailure;
            paintFailure.IsStroke = false;

            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paintFailure);
            canvas.Restore();
        }
        else if (deviceStatus.IsOn)
        {
            // The on mark stands 6 units high, as in the CIM scheme's default style; the off mark is 4.
            Draw.DrawRectWithCoords(canvas, 0, -2, -4, 4, paint);
        }
        else
        {
            Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
        }
    }

    private void PaintKnifeCircleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();

        paint.Color = Color;

        if (deviceStatus.IsUnreliable)
            return;

        if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle + 45);
            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle + 45);

            using var paintFailure = new SKPaint();

            paintFailure.Color = Draw.ColorFailure;
            paintFailure.IsStroke = false;

            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paintFailure);
            canvas.Restore();
        }
        else if (deviceStatus.IsOn)
        {
            // The on mark differs from the plain knife style only in its last coordinate, 2
            // instead of 4.
            Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
        }
        else
        {
            canvas.Save();
            // In the knife-circle styles the off mark turns a fixed 30 degrees, with no
            // compensation for RotateAngle.
            canvas.RotateDegrees(30);
            Draw.DrawRectWithCoords(canvas, -1, -5, 3, -1, paint);
            canvas.Restore();
        }
    }

    /// <summary>
    /// The setting is read on every Paint call, so a changed scheme setting shows on the next
    /// paint.
    /// </summary>
    private SettingsSchemeDisconnectorStyle DetectStyle()
    {
        if (IsRegimeElement)
        {
            return Scene.SchemeSettings.SchemeDisconnectorRegimeStyle;
        }

        return Scene.SchemeSettings.SchemeDisconnectorStyle;
    }
}
