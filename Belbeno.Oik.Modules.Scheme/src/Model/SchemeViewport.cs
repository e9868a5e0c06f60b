namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Статические методы для работы с рабочим пространством мнемосхемы.
/// </summary>
public static class SchemeViewport
{
    /// <summary>
    /// Возвращает скорректированную координату мыши на полотне.
    /// </summary>
    /// <param name="screenCoord">Экранная координата.</param>
    /// <param name="offset">Смещение полотна.</param>
    /// <param name="scale">Масштаб полотна.</param>
    /// <returns>Скорректированное значение координаты.</returns>
    public static float GetCorrectedCoord(float screenCoord, float offset, float scale) => 
        (screenCoord - offset) / scale;

    /// <summary>
    /// Рассчитывает нормализованное (ограниченное границами диапазона) значение масштаба мнемосхем.
    /// В случае если значения задано некорректно возвращается минимальный размер границ диапазона.
    /// </summary>
    /// <param name="scale">Текущий масштаб изображения.</param>
    /// <param name="minScale">Минимальное возможное значение.</param>
    /// <param name="maxScale">Максимальное возможное значение.</param>
    /// <returns>Номализованное значение.</returns>
    public static float GetNormalizedScale(float scale, float minScale, float maxScale)
    {
        // No check that minScale is at most maxScale; if they cross, any scale above maxScale
        // returns maxScale.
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

    /// <summary>
    /// Расчитывает масштаб на основании критерия вписывания мнемосхемы в рабочую область.
    /// </summary>
    /// <param name="dimension">Размерность, по которой будет выполнено вписывание.</param>
    /// <param name="sceneWidth">Ширина сцены.</param>
    /// <param name="sceneHeight">Высота сцены.</param>
    /// <param name="canvasWidth">Ширина области отрисовки.</param>
    /// <param name="canvasHeight">Высота области отрисовки.</param>
    /// <returns>Значение масштаба.</returns>
    public static float GetFitToScale(FitToDimension dimension, float sceneWidth, float sceneHeight, float canvasWidth,
        float canvasHeight)
    {
        // A scene with no area gives scale 1, so there is no division by zero.
        if (sceneWidth <= 0f || sceneHeight <= 0f)
        {
            return 1f;
        }

        float scale;
        switch (dimension)
        {
            case FitToDimension.Width:
                scale = canvasWidth / sceneWidth;
                break;
            case FitToDimension.Height:
                scale = canvasHeight / sceneHeight;
                break;
            // The default fits both sides, e.g. canvas 800x600 and scene 400x400 gives min(2, 1.5)
            // = 1.5.
            default:
                scale = Math.Min(canvasWidth / sceneWidth, canvasHeight / sceneHeight);
                break;
        }

        return scale;
    }

    /// <summary>
    /// Рассчитывает оффсеты, которые позиционируют сцену в центре рабочего пространства.
    /// </summary>
    /// <param name="sceneWidth">Ширина сцены.</param>
    /// <param name="sceneHeight">Высота сцены.</param>
    /// <param name="canvasWidth">Ширина области отрисовки.</param>
    /// <param name="canvasHeight">Высота области отрисовки.</param>
    /// <param name="scale">Текущий масштаб схемы.</param>
    /// <returns>Оффсеты по x и по y.</returns>
    public static (float, float) GetCenteredOffsets(float sceneWidth, float sceneHeight, float canvasWidth,
        float canvasHeight, float scale)
    {
        var horizontal = canvasWidth - sceneWidth * scale;
        var vertical = canvasHeight - sceneHeight * scale;

        // Only a scene smaller than the canvas is centred; a larger one is pinned to 0. For
        // example 1000 - 333*3 = 1 gives ceil(0.5) = 1.
        return (horizontal > 0 ? (float) Math.Ceiling(horizontal / 2) : 0,
            vertical > 0 ? (float) Math.Ceiling(vertical / 2) : 0);
    }

    /// <summary>
    /// Рассчитывает оффсеты, которые позиционируют заданную точку сцены в центре рабочего пространства.
    /// </summary>
    /// <param name="sceneX">Координата X на сцене</param>
    /// <param name="sceneY">Координата Y на сцене</param>
    /// <param name="canvasWidth">Ширина области отрисовки</param>
    /// <param name="canvasHeight">Высота области отрисовки></param>
    /// <param name="scale">Текущий масштаб схемы</param>
    /// <returns>Оффсеты по x и по y.</returns>
    public static (float, float) GetCenteredAtPointOffsets(float sceneX, float sceneY, float canvasWidth,
        float canvasHeight, float scale)
    {
        // For example a 800-wide canvas, sceneX 100 and scale 2 give 400 - 200 = 200.
        float offsetXInCenter = canvasWidth / 2.0f - sceneX * scale;
        float offsetYInCenter = canvasHeight / 2.0f - sceneY * scale;
        return (offsetXInCenter, offsetYInCenter);
    }

    /// <summary>
    /// Выполняет нормализацию дельты для масштабирования сцены.
    /// </summary>
    /// <param name="currentScale">Текущий масштаб.</param>
    /// <param name="requestedDelta">Требуемая дельта.</param>
    /// <param name="minScale">Минимальное значение масштаба.</param>
    /// <param name="maxScale">Максимальное значение масштаба.</param>
    /// <returns>Нормализованная дельта.</returns>
    public static float NormalizeZoomDelta(float currentScale, float requestedDelta, float minScale, float maxScale)
    {
        var normalizedRequestedDelta = requestedDelta;

        var potentialScale = currentScale * normalizedRequestedDelta;

        // A result strictly between 0.9 and 1.1 is snapped to exactly 1; e.g. current 0.95 and
        // delta 1.1 gives 1.045, so the delta becomes 1/0.95.
        if (potentialScale < 1.1f && potentialScale > 0.9f && !potentialScale.Equals(1f))
        {
            normalizedRequestedDelta /= potentialScale;
        }

        potentialScale = currentScale * normalizedRequestedDelta;

        // The limits are checked after snapping, so a snapped 1 outside [min, max] is clamped too.
        // The result is a factor, not a new scale.
        if (potentialScale < minScale)
        {
            normalizedRequestedDelta = minScale / currentScale;
        }
        else if (potentialScale > maxScale)
        {
            normalizedRequestedDelta = maxScale / currentScale;
        }

        return normalizedRequestedDelta;
    }

    /// <summary>
    /// Вычисляет дельту для смещения сцены, для восстановления целевой точки в схеме с новым масштабом.
    /// </summary>
    /// <param name="offset">Текущее смещение.</param>
    /// <param name="center">Координата точки.</param>
    /// <param name="scale">Масштаб.</param>
    /// <returns>Рассчитанная дельта.</returns>
    public static float GetZoomMoveDelta(float offset, float center, float scale) => (offset - center) * (scale - 1.0f);

    /// <summary>
    /// Расчитывает масштаб отображения сцены в навигаторе.
    /// </summary>
    /// <param name="maxWidth">Маскимальная ширина вида сцены в навигаторе.</param>
    /// <param name="maxHeight">Максимальная высота вида сцены в навигаторе.</param>
    /// <param name="sceneWidth">Ширина сцены.</param>
    /// <param name="sceneHeight">Высота сцены.</param>
    /// <returns>Скорректированный масштаб.</returns>
    public static float GetNavigatorScale(float maxWidth, float maxHeight, float sceneWidth, float sceneHeight) =>
        Math.Min(maxWidth / sceneWidth, maxHeight / sceneHeight);

    /// <summary>
    /// Получает скорректированную координату (в соответствии с параметрами сцены) координату в навигаторе.
    /// </summary>
    /// <param name="coord">Координата в навигаторе.</param>
    /// <param name="navigatorScale">Масштаб в навигаторе.</param>
    /// <param name="scale">Масштаб сцены.</param>
    /// <returns>Скорректированная координата.</returns>
    public static float GetCorrectedNavigatorCoord(float coord, float navigatorScale, float scale)
    {
        // Converts a navigator coordinate to an unscaled scene coordinate, then to the scene's
        // current scale.
        return coord / navigatorScale * scale;
    }

}
