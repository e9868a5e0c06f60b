/*
 * Math for panning and zooming a scene on a canvas, where a screen point equals offset plus scene
 * point times scale.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Svg
{
    public static class SvgViewport
    {
        public static float GetCorrectedCoord(float screenCoord, float offset, float scale)
        {
            // Inverse of that mapping, e.g. screen 300, offset 100 and scale 2 give scene
            // coordinate 100.
            return (screenCoord - offset) / scale;
        }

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

        public static float GetFitToScale(FitToDimension dimension, float sceneWidth, float sceneHeight, float canvasWidth, float canvasHeight)
        {
            // Empty scene sizes return 1 to avoid dividing by zero; otherwise, e.g., a 1000×500
            // scene on an 800×600 canvas gives 0.8 for the default fit.
            if (sceneWidth <= 0 || sceneHeight <= 0)
            {
                return 1;
            }
            
            return dimension switch
            {
                FitToDimension.Width => canvasWidth / sceneWidth,
                FitToDimension.Height => canvasHeight / sceneHeight,
                _ => Math.Min(canvasWidth / sceneWidth, canvasHeight / sceneHeight)
            };

        }

        public static (float sx, float sy) GetCenteredOffsets(float sceneWidth, float sceneHeight, float canvasWidth, float canvasHeight, float scale)
        {
            float x = canvasWidth - sceneWidth * scale;
            float y = canvasHeight - sceneHeight * scale;

            // Only positive leftover space is split, rounded up, so 301 spare pixels give 151; a
            // scene larger than the canvas stays at 0.
            return (x > 0 ? (float)Math.Ceiling(x / 2) : 0,
                    y > 0 ? (float)Math.Ceiling(y / 2) : 0);
        }

        public static (float sx, float sy) GetCenteredAtPointOffsets(float sceneX, float sceneY, float canvasWidth, float canvasHeight, float scale)
        {
            return (canvasWidth / 2 - sceneX * scale,
                    canvasHeight / 2 - sceneY * scale);
        }

        public static float NormalizeZoomDelta(float currentScale, float requestedDelta, float minScale, float maxScale)
        {
            float delta = requestedDelta;
            float curr = currentScale * delta;
            
            // вилка 0.9 - 1.1 сбрасывает масштаб на 100%
            if (curr < 1.1 && curr > 0.9 && !curr.Equals(1))
            {
                // This makes the resulting scale exactly 1: current 0.95 with delta 1.1 gives
                // 1.045, so delta becomes about 1.0526.
                delta /= curr;
                curr = currentScale * delta;
            }

            // Clamping returns the delta that lands exactly on the limit, e.g. current 2, delta 2
            // and max 3 give 1.5.
            if (curr < minScale)
            {
                delta = minScale / currentScale;
            }
            else if(curr > maxScale)
            {
                delta = maxScale / currentScale;
            }

            return delta;
        }

        public static float GetZoomMoveDelta(float offset, float center, float scale)
        {
            // Adding this to the offset keeps the scene point under center in place when the scale
            // is multiplied by scale.
            return (offset - center) * (scale - 1);
        }
        
        public static float GetNavigatorScale(float maxWidth, float maxHeight, float sceneWidth, float sceneHeight)
        {
            return Math.Min(maxWidth / sceneWidth, maxHeight / sceneHeight);
        }
        
        public static float GetCorrectedNavigatorCoord(float coord, float navigatorScale, float scale)
        {
            return (coord / navigatorScale) * scale;
        }
    }
}
