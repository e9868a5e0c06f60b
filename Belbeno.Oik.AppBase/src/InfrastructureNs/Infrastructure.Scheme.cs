/*
 * Holds the canvas pixel-scaling switch the scheme module reads, and asks the user for a sheet's
 * width and height in two prompts.
 */
using System.Threading.Tasks;
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>The infrastructure members the scheme module (021) calls.</summary>
    public abstract partial class Infrastructure
    {
        public bool IsCanvasIgnorePixelScaling { get; set; }

        public async Task<(int, int)> TryGetLetterDimensions(IModalService modalService)
        {
            int width = 0, height = 0;
            // The prompts run in turn: cancelling the width prompt skips the height prompt and
            // gives (0, 0).
            if (!await modalService.TryPromptIntAsync(v => width = v, "Ширина листа, пикселей", "Далее", 10000))
                return (0, 0);
            if (!await modalService.TryPromptIntAsync(v => height = v, "Высота листа, пикселей", "Сохранить", 10000))
                return (0, 0);
            // A size that is not positive also gives (0, 0), so callers check one value: width 800
            // and height 0 gives (0, 0).
            return width > 0 && height > 0 ? (width, height) : (0, 0);
        }
    }
}
