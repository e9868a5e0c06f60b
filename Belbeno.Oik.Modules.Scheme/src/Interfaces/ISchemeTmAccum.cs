/*
 * Accumulator window whose owner and input are set by chained calls, with an asynchronous Prepare
 * step.
 */
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces;

public interface ISchemeTmAccum : IDocument
{
    ISchemeTmAccum SetOwner(ISchemeSvgCimDocument owner);
    ISchemeTmAccum SetInput(TmAccum accum);
    Task Prepare();
}
