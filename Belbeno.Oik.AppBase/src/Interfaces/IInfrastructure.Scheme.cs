using System.Threading.Tasks;

namespace AppBaseNs.Interfaces
{
    /// <summary>The infrastructure members the scheme module (021) calls.</summary>
    public partial interface IInfrastructure
    {
        string EnsureDocumentsPath();

        /// <summary>The scheme canvases draw in device pixels, not scaled by the screen's DPI.</summary>
        bool IsCanvasIgnorePixelScaling { get; }

        /// <summary>
        /// Asks for the size of one sheet (width, height in pixels) a big scheme is cut into when saved
        /// to files; (0, 0) when the user cancels.
        /// </summary>
        Task<(int, int)> TryGetLetterDimensions(IModalService modalService);
    }
}
