/*
 * Draws a round signal lamp whose look depends on a device status built from the scene, the main
 * telemetry status, the bindings and DefaultState. An unreliable status gives a plain circle in
 * the unreliable colour with a mark. Otherwise a filled circle gets three 60-degree wedges in the
 * on or off colour. Device marks are drawn last in both cases.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Мигающий сигнал
/// </summary>
public class Blinker : Element, IXyElement, IDeviceElement {
    
    /// <summary>
    /// Ширина элемента
    /// </summary>
    public override int Width => 24;

    /// <summary>
    /// Высота элемента
    /// </summary>
    public override int Height => 24;
    
    /// <summary>
    /// Возможность поворота элемента
    /// </summary>
    public override bool IsRotateEnabled => false;

    /// <summary>
    /// Возможность отражения элемента
    /// </summary>
    public override bool IsMirrorEnabled => false;

    /// <summary>
    /// Сигнал по умолчанию (включен/выключен)
    /// </summary>
    public byte DefaultState { get; set; }
    
    /// <summary>
    /// Цвет фона включённого сигнала
    /// </summary>
    public SKColor ColorBgOn { get; set; }
    
    /// <summary>
    /// Цвет фона выключенного сигнала
    /// </summary>
    public SKColor ColorBgOff { get; set; }

    /// <summary>
    /// Отрисовывает элемент на объекте <see cref="SKCanvas"/>
    /// </summary>
    /// <param name="canvas">Объект <see cref="SKCanvas"/> для отрисовки</param>
    public override void Paint(SKCanvas canvas) {
        // The status is computed once per paint, and IsUnreliable and IsOn both read from this one
        // object.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);
        using var paint = new SKPaint();
        using var paintBg = new SKPaint();
        using var paintBorder = new SKPaint();
        using var path = new SKPath();
        // An empty BorderColor falls back to the default border colour.
        paintBorder.Color = BorderColor != SKColor.Empty ? BorderColor : Draw.ColorDefaultBorder;
        paintBorder.IsStroke = true;
        // An empty BgColor also falls back to the default border colour, not to a separate
        // background default.
        paint.Color = BgColor != SKColor.Empty ? BgColor : Draw.ColorDefaultBorder;
        paint.IsStroke = false;
        paintBg.IsStroke = false;
        
        // The grey rounded square is drawn first, so everything painted afterwards lies on top of
        // it.
        using (var paintError = new SKPaint()) {
            paintError.Color = new SKColor(192, 192, 192);
            paintError.IsStroke = false;
            canvas.DrawRoundRect(Util.SquareInCenter(12), 4, 4, paintError);
        }
        
        // In this branch the circle is filled before it is stroked, so the outline stays visible.
        if (status.IsUnreliable) {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawCircle(0, 0, 10, paint);
            canvas.DrawCircle(0, 0, 10, paintBorder);
            DrawUnreliableMark(canvas, status, 0, 0, 10);
        } else {
            canvas.DrawCircle(0, 0, 10, paint);
            // The wedges use ColorBgOn or ColorBgOff, and the base circle keeps BgColor. The
            // result alternates between the two colours.
            paintBg.Color = status.IsOn ? ColorBgOn : ColorBgOff;
            path.MoveTo(0, 0);
            path.LineTo(10, 0);
            // Because ArcTo is called with forceMoveTo false, Skia joins the current point to the
            // arc start with a straight spoke. Close then returns to the centre. The wedges span
            // -60..0, 60..120 and 180..240 degrees, and the gaps between them show the base fill.
            path.ArcTo(Util.SquareInCenter(10), 0, -60, false);
            path.Close();
            path.MoveTo(0, 0);
            path.LineTo(10 * MathUtil.Cos(60), 10 * MathUtil.Sin(60));
            path.ArcTo(Util.SquareInCenter(10), 60, 60, false);
            path.Close();
            path.MoveTo(0, 0);
            path.LineTo(-10, 0);
            path.ArcTo(Util.SquareInCenter(10), 180, 60, false);
            path.Close();
            canvas.DrawPath(path, paintBg);
            canvas.DrawPath(path, paintBorder);
            canvas.DrawCircle(0, 0, 10, paintBorder);
        }
        
        // Called after both branches, so the marks overlay the lamp whatever its state.
        DrawDeviceMarks(canvas, status, 12, 12, 12, -12);
    }
}
