using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Дуга
/// </summary>
public class Arc : XyComplexElement {
    
    /// <summary>
    /// X для третей опорной точки
    /// </summary>
    private float _x3;
    
    /// <summary>
    /// Y для третей опорной точки
    /// </summary>
    private float _y3;
    
    /// <summary>
    /// X для четвертой опорной точки
    /// </summary>
    private float _x4;
    
    /// <summary>
    /// Y для четвертой опорной точки
    /// </summary>
    private float _y4;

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
    /// Корректен ли набор координат для описания элемента
    /// </summary>
    protected override bool IsValid => Xy?.Count >= 4;

    /// <summary>
    /// Изменяет размер элемента по границам
    /// </summary>
    public override void Resize() {
        // An arc needs at least four points, and IsValid checks this. The first two points are the
        // corners of the bounding rectangle, and the third and fourth set the directions of the
        // arc's start and end. Any points beyond the fourth are ignored.
        if (!IsValid) return;
        X1 = Xy![0].X;
        Y1 = Xy![0].Y;
        X2 = Xy![1].X;
        Y2 = Xy![1].Y;
        _x3 = Xy![2].X;
        _y3 = Xy![2].Y;
        _x4 = Xy![3].X;
        _y4 = Xy![3].Y;
    }

    /// <summary>
    /// Проверяет, содержатся ли данные координаты в элементе
    /// </summary>
    /// <param name="x">Координата X</param>
    /// <param name="y">Координата Y</param>
    public override bool ContainsPoint(float x, float y) => BaseContainsPoint(x, y);

    /// <summary>
    /// Отрисовывает выделение элемента на объекте <see cref="SKCanvas"/>
    /// </summary>
    /// <param name="canvas">Объект <see cref="SKCanvas"/> для отрисовки</param>
    /// <param name="color">Цвет выделения</param>
    protected override void PaintHighlight(SKCanvas canvas, SKColor color) => BasePaintHighlight(canvas, color);

    /// <summary>
    /// Отрисовывает элемент на объекте <see cref="SKCanvas"/>
    /// </summary>
    /// <param name="canvas">Объект <see cref="SKCanvas"/> для отрисовки</param>
    public override void Paint(SKCanvas canvas) {
        if (!IsValid) return;
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        // The rectangle is moved to the origin and standardized, so the arc draws correctly even
        // when X2 < X1 or Y2 < Y1.
        var normalizedRect = Util.Rect(0, 0, X2 - X1, Y2 - Y1).Standardized;
        // The angles are measured from the center of the rectangle in absolute coordinates, which
        // is the midpoint plus X1/Y1. For example, with X1=0, Y1=0, X2=20, Y2=20 and the third
        // point at (20, 10), the start angle is 0°.
        var aStart = MathUtil.RadToDegree(
            (float)Math.Atan2(_y3 - normalizedRect.MidY - Y1, _x3 - normalizedRect.MidX - X1));
        var aEnd = MathUtil.RadToDegree(
            (float)Math.Atan2(_y4 - normalizedRect.MidY - Y1, _x4 - normalizedRect.MidX - X1));
        Draw.DrawArc(canvas, normalizedRect, aStart, aEnd, paint);
    }
}
