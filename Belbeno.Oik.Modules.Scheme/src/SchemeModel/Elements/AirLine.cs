using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Абстрактная линия
/// </summary>
public class AirLine : XyComplexElement, IDependableOnTopologyElement {
    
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
    /// Толщина линии
    /// </summary>
    public byte? Weight { get; set; }

    /// <summary>
    /// Отрисовывает элемент на объекте <see cref="SKCanvas"/>
    /// </summary>
    /// <param name="canvas">Объект <see cref="SKCanvas"/> для отрисовки</param>
    public override void Paint(SKCanvas canvas) {
        // Nothing is drawn when the coordinate set is not valid. Weight may be null, and it is
        // passed to UpdatePaintWeight as is. The style is applied after the weight, in case the
        // style depends on the stroke width.
        if (!IsValid) return;
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.IsStroke = true;
        paint.Color = Color;
        UpdatePaintWeight(paint, Weight);
        UpdatePaintStyle(paint);
        // The path is built in coordinates relative to the element, which is why Width and Height
        // are 0 and the shape comes only from the points.
        PrepareRelativePath(path, false);
        canvas.DrawPath(path, paint);
    }
}
