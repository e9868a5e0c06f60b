/*
 * Pure arithmetic for the scheme view. Throughout it uses screen = scene * scale + offset.
 * GetCorrectedCoord inverts that relation, and the offset helpers solve it for the offset. It also
 * clamps and fits the scale, snaps zoom steps and sizes the navigator thumbnail.
 */
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// Расчёты координат и масштаба для области просмотра схемы</summary>
public static class SchemeViewport
{
    /// <summary>
    /// Example: screen coordinate 250 with offset 50 and scale 2 gives scene coordinate 100. A zero
    /// scale yields infinity or NaN rather than an exception.
    /// </summary>
    public static float GetCorrectedCoord(float screenCoord, float offset, float scale) =>
        (screenCoord - offset) / scale;

    public static float GetNormalizedScale(float scale, float minScale, float maxScale)
    {
        if (scale > maxScale)
        {
            return maxScale;
        }

        if (scale < minScale)
        {
            return minScale;
        }

        return scale;
    }

    public static float GetFitToScale(
        FitToDimension dimension,
        float sceneWidth, float sceneHeight,
        float canvasWidth, float canvasHeight)
    {
        // A scene of zero or negative size would divide by zero or flip the sign, so scale 1 is
        // returned instead.
        if (sceneWidth <= 0 || sceneHeight <= 0)
        {
            return 1;
        }

        float computedScale;
        switch (dimension)
        {
            case FitToDimension.Width:
                computedScale = canvasWidth / sceneWidth;
                break;
            case FitToDimension.Height:
                computedScale = canvasHeight / sceneHeight;
                break;
            default:
                // Any other dimension fits both axes at once. A canvas of 800x600 and a scene of
                // 1600x600 give min(0.5, 1) = 0.5, so the whole scene is visible.
                computedScale = MathF.Min(canvasWidth / sceneWidth, canvasHeight / sceneHeight);
                break;
        }

        return computedScale;
    }

    public static (float X, float Y) GetCenteredOffsets(
        float sceneWidth, float sceneHeight,
        float canvasWidth, float canvasHeight,
        float scale)
    {
        var spareX = canvasWidth - sceneWidth * scale;
        var spareY = canvasHeight - sceneHeight * scale;
        // Only positive spare space is halved and rounded up. A scene larger than the canvas is
        // pinned at offset 0 on that axis. Example: canvas 800, scene 300 at scale 2 leaves 200
        // spare, which gives offset 100.
        return (
            spareX > 0 ? MathF.Ceiling(spareX / 2) : 0,
            spareY > 0 ? MathF.Ceiling(spareY / 2) : 0);
    }

    public static (float X, float Y) GetCenteredAtPointOffsets(
        float sceneX, float sceneY, 
        float canvasWidth, float canvasHeight,
        float scale)
    {
        return (
            (canvasWidth / 2) - sceneX * scale,
            (canvasHeight / 2) - sceneY * scale
        );
    }

    /// <summary>
    /// Возвращает нормализованную дельту масштаба, через которую получается итоговый масштаб</summary>
    /// <remarks>
    /// Вблизи единицы итоговый масштаб притягивается к 1, а также ограничивается минимальным и максимальным масштабом
    /// </remarks>
    public static float NormalizeZoomDelta(float currentScale, float requestedDelta, float minScale, float maxScale)
    {
        var mark = requestedDelta;

        var resultScale = currentScale * mark;
        // Snaps the result to exactly 1. Current scale 0.95 with delta 1.1 gives 1.045, which is
        // inside (0.9, 1.1). The delta becomes 1.1 / 1.045, and current times the new delta is 1.
        if (resultScale < 1.1f && resultScale > 0.9f && !resultScale.Equals(1))
        {
            mark = mark / resultScale;
        }
        
        resultScale = currentScale * mark;
        // Clamping uses the already snapped delta, so minScale and maxScale take priority when 1
        // lies outside them.
        if (resultScale < minScale)
        {
            mark = minScale / currentScale;
        }
        else if (resultScale > maxScale)
        {
            mark = maxScale / currentScale;
        }

        return mark;
    }

    /// <summary>
    /// Returns the amount to add to the offset so that screen point center keeps showing the same
    /// scene point when the scale is multiplied by the given factor. A factor of 1 gives 0.
    /// </summary>
    public static float GetZoomMoveDelta(float offset, float center, float scale) =>
        (offset - center) * (scale - 1);

    /// <summary>
    /// The largest scale at which the scene fits within both navigator limits. A zero scene size
    /// divides by zero.
    /// </summary>
    public static float GetNavigatorScale(float maxWidth, float maxHeight, float sceneWidth, float sceneHeight) =>
        MathF.Min(maxWidth / sceneWidth, maxHeight / sceneHeight);

    /// <summary>
    /// Converts a navigator coordinate back to scene units, then to main-view units at the current
    /// scale.
    /// </summary>
    public static float GetCorrectedNavigatorCoord(float coord, float navigatorScale, float scale) =>
        (coord / navigatorScale) * scale;
}
