using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// SVG document (factory 111), opened by the shell and the catalogue for documents of type Svg.
    /// </summary>
    public interface ISvgDocument : IDocument
    {
    }
}
