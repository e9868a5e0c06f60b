using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Опора воздушной ЛЭП
/// </summary>
public class Bearing : Element, IXyElement, IDependableOnTopologyElement {
    
    /// <summary>
    /// Ширина элемента
    /// </summary>
    public override int Width => 16;

    /// <summary>
    /// Высота элемента
    /// </summary>
    public override int Height => 16;

    /// <summary>
    /// Возможность поворота элемента
    /// </summary>
    public override bool IsRotateEnabled => false;

    /// <summary>
    /// Возможность отражения элемента
    /// </summary>
    public override bool IsMirrorEnabled => false;

    /// <summary>
    /// Отрисовывает элемент на объекте <see cref="SKCanvas"/>
    /// </summary>
    /// <param name="canvas">Объект <see cref="SKCanvas"/> для отрисовки</param>
    public override void Paint(SKCanvas canvas) {
        // The radius is half the element size, 16 / 2 = 8, so the circle fits exactly within the
        // 16×16 element around the center. A null weight is passed to UpdatePaintWeight.
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint, null);
        canvas.DrawCircle(0, 0, 16 / 2f, paint);
    }
}
