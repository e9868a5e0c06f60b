/*
 * Editor contract for tech parameters that takes one TmAnalog through SetInput, which returns the
 * interface for chaining.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ITmAnalogTechParametersEditor : IDocument
    {
        ITmAnalogTechParametersEditor SetInput(TmAnalog tmAnalog);
    }
}
