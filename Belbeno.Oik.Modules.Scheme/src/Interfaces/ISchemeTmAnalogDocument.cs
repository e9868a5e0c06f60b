/*
 * Contract for a TmAnalog document under an SVG scheme owner; the setters return the interface for
 * chaining, and Prepare is awaitable.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTmAnalogDocument : IDocument
    {
        ISchemeTmAnalogDocument SetOwner(ISchemeSvgDocument owner);

        ISchemeTmAnalogDocument SetInput(TmAnalog analog);

        Task Prepare();
    }
}
