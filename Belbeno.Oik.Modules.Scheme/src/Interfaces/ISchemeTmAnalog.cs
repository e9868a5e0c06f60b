/*
 * Analog value window. SetOwner and SetInput return the interface for chaining, and Prepare
 * returns a Task.
 */
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTmAnalog :
        IDocument
    {
        ISchemeTmAnalog SetOwner(ISchemeSvgCimDocument owner);
        ISchemeTmAnalog SetInput(TmAnalog analog);
        Task Prepare();
    }
}
