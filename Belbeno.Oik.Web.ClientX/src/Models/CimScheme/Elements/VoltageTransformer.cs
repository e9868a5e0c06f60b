using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
///     Трансформатор напряжения
/// </summary>
public class VoltageTransformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
    private int _width;
    private int _height;

    public override int Width => _width;

    public override int Height => _height;

    public override bool IsRotateEnabled => true;

    /// <summary>
    ///     Трансформатор напряжения с двумя обмотками отразить невозможно, так как он симметричен относительно оси Y
    ///     Трансформатор напряжения с тремя и четырьмя обмотками имеет вершину треугольника (первую обмотку) смещенной
    ///     относительно центра на 6 пикселей, следовательно, если отразить фигуру относительно оси Y, то вершина
    ///     треугольника окажется не в центре, как в оригинале, а отобразится на шесть пикселей влево
    /// </summary>
    public override bool IsMirrorEnabled => false;

    public byte WindingsCount { get; set; }

    /// <summary>
    /// Only counts 2, 3 and 4 have sizes; any other count keeps the previous size.
    /// </summary>
    public void Resize()
    {
        switch (WindingsCount)
        {
            case 2:
                _width = 18;
                _height = 30;

                break;
            case 3:
                _width = 30;
                _height = 30;

                break;
            case 4:
                _width = 42;
                _height = 42;

                break;
        }

        PrepareBound();
    }

    /// <summary>
    /// Every winding is a circle of radius 9 in one colour; other counts draw nothing.
    /// </summary>
    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            switch (WindingsCount)
            {
                case 2:
                    // Centres 12 apart with radius 9 overlap by 6 pixels; the bounding height is
                    // 12 + 18 = 30.
                    DrawWinding(0, -6);
                    DrawWinding(0, 6);

                    break;
                case 3:
                    DrawWinding(0, -7);
                    DrawWinding(6, 0);
                    DrawWinding(-6, 0);

                    break;
                case 4:
                    DrawWinding(0, -7);
                    // For four windings the side circles at plus and minus 12 give width 24 + 18 =
                    // 42.
                    DrawWinding(12, 0);
                    DrawWinding(-12, 0);
                    DrawWinding(0, 8);

                    break;
            }

            return;

            void DrawWinding(float x, float y)
            {
                canvas.DrawCircle(x, y, 9, paint);
            }
        }
    }
}
