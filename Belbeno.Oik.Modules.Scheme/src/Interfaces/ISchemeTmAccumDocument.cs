/*
 * Contract for a TmAccum document under an SVG scheme owner; the setters return the interface for
 * chaining, and Prepare is awaitable.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTmAccumDocument : IDocument
    {
        ISchemeTmAccumDocument SetOwner(ISchemeSvgDocument owner);

        ISchemeTmAccumDocument SetInput(TmAccum accum);

        Task Prepare();
    }
}
