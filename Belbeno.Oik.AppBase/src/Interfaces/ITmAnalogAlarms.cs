/*
 * Alarm document for one TmAnalog, configured by chaining SetOwner and SetInput, which both return
 * the interface, then refreshed by awaiting Update.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Interfaces
{
    public interface ITmAnalogAlarms : IDocument, IOrderParentContextResources
    {
        bool HasAlarms { get; }

        ITmAnalogAlarms SetOwner(Document owner, Func<Task> onTechParametersUpdated = null);

        ITmAnalogAlarms SetInput(TmAnalog analog);

        Task Update();
    }
}
