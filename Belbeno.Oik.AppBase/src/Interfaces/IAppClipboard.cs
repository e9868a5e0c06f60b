/*
 * Keeps one nullable slot for each telemetry and CIM item type, each paired with its own event
 * collection, along with histories of statuses, analogs and tags that are returned as read-only
 * collections.
 */
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils.Services;
using System.Collections.Generic;

namespace AppBaseNs.Interfaces
{
    public interface IAppClipboard
    {
        TmTag? TmTag { get; set; }
        TmAnalog? TmAnalog { get; set; }
        TmStatus? TmStatus { get; set; }

        CimResource? CimResource { get; set; }
        CimEquipment? CimEquipment { get; set; }
        CimConductingEquipment? CimConductingEquipment { get; set; }
        CimTerminal? CimTerminal { get; set; }

        EventHandlerCollection TmTagChangedEvent { get; }
        EventHandlerCollection TmAnalogChangedEvent { get; }
        EventHandlerCollection TmStatusChangedEvent { get; }
        EventHandlerCollection CimResourceChangedEvent { get; }
        EventHandlerCollection CimEquipmentChangedEvent { get; }
        EventHandlerCollection CimConductingEquipmentChangedEvent { get; }
        EventHandlerCollection CimTerminalChangedEvent { get; }

        IReadOnlyCollection<TmStatus> GetStatusHistory();
        IReadOnlyCollection<TmAnalog> GetAnalogHistory();
        IReadOnlyCollection<TmTag> GetTagHistory();
        /// <summary>
        /// This overload takes a TmaType that selects which tag history is returned.
        /// </summary>
        IReadOnlyCollection<TmTag> GetTagHistory(TmaType tmaType);
    }
}
