/*
 * Editor document for an analog's technical parameters; its TmAnalog is set through SetInput,
 * which can be chained.
 */
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public interface ITmAnalogTechParametersEditor : IDocument, IOrderParentContextResources
    {
        ITmAnalogTechParametersEditor SetInput(TmAnalog tmAnalog);
    }
}
