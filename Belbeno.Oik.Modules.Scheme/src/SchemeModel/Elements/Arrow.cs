using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Стрелка в конце линии
/// </summary>
public class Arrow : XyComplexElement {
    
    /// <summary>
    /// Ширина элемента
    /// </summary>
    public override int Width => 0;
    
    /// <summary>
    /// Высота элемента
    /// </summary>
    public override int Height => 0;
    
    /// <summary>
    /// Возможность поворота элемента
    /// </summary>
    public override bool IsRotateEnabled => false;
    
    /// <summary>
    /// Возможность отражения элемента
    /// </summary>
    public override bool IsMirrorEnabled => false;

    /// <summary>
    /// Толщина
    /// </summary>
    public byte Weight { get; set; }
    
    /// <summary>
    /// Стиль линии
    /// </summary>
    public Modus.LineStyle Style { get; set; }
    
    /// <summary>
    /// Тип стрелки линии
    /// </summary>
    public Modus.ArrowType ArrowType { get; set; }

    /// <summary>
    /// Отрисовывает элемент на объекте <see cref="SKCanvas"/>
    /// </summary>
    /// <param name="canvas">Объект <see cref="SKCanvas"/> для отрисовки</param>
    public override void Paint(SKCanvas canvas) {
        // The arrow wings are 6 units long, multiplied by the line weight when the weight is above
        // 1. For example, weight 3 gives 18, while weights 0 and 1 both give 6.
        const float wingsLength = 6f;
        if (!IsValid) return;
        // The arrowhead is placed on the last segment of the polyline.
        var (x1, y1, x2, y2) = GetLastLineRelativeCoords();
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.IsStroke = true;
        // The arrowheads are drawn before the dash style is set, so they always come out solid.
        // The path effect is applied only to the line that follows.
        Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
        var wingsLengthCalculated = Weight > 1 ? wingsLength * Weight : wingsLength;
        Draw.DrawArrow(canvas, x1, y1, x2, y2, wingsLengthCalculated, false, paint);
        // A double arrow adds a reversed arrowhead on the same last segment.
        if (ArrowType == Modus.ArrowType.Double) Draw.DrawReverseArrow(canvas, x1, y1, x2, y2, wingsLengthCalculated, false, paint);
        Draw.SetPathEffect(paint, Style, Weight * Scene.SchemeCurrentScale);
        PrepareRelativePath(path, false);
        canvas.DrawPath(path, paint);
    }
}
