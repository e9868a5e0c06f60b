using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

public partial class Scene
{
    /// <summary>
    /// The navigator: the whole scheme in small (each element as its navigator figure) with the
    /// part the main canvas shows framed.
    /// </summary>
    public void PaintNavigator(SKCanvas canvas, float navigatorScale,
        float x, float y, float scale, int canvasWidth, int canvasHeight)
    {
        canvas.Clear(BgColor);
        canvas.Save();
        canvas.Scale(navigatorScale);

        foreach (var element in SortedElements)
            if (!element.IsHidden)
                element.PaintForNavigator(canvas);

        using (var paint = new SKPaint())
        {
            paint.IsAntialias = true;
            paint.Color = Draw.ColorNavigatorSelection.WithAlpha(Draw.NavigatorAlphaLevel);
            var screen = GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight);
            canvas.DrawRect(screen, paint);
            paint.IsStroke = true;
            paint.StrokeWidth = 2 / navigatorScale;
            paint.Color = Draw.ColorNavigatorSelection;
            canvas.DrawRect(screen, paint);
        }

        canvas.Restore();
    }
}
