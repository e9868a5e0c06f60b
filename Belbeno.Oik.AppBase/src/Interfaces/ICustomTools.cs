/*
 * Tool position given by a settable CanvasLeft, an UpdateLocation method taking the same value,
 * and a change event.
 */
using Belbeno.Oik.Utils.Services;
using SkiaSharp;

namespace AppBaseNs.Interfaces
{
    public interface ICustomTools
    {
        bool IsCanvasBound { get; }

        double CanvasLeft { get; set; }
        EventHandlerCollection LocationChanged { get; }

        void UpdateLocation(double canvasLeft);
    }
}
