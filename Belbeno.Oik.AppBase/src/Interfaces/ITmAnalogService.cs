/*
 * Analog telemetry service tied to an owner document through SetOwner; it opens alarms, updates
 * alarm values and updates technical parameters asynchronously, with an optional callback to await
 * after parameters change.
 */
using System;
using System.Threading.Tasks;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public interface ITmAnalogService
    {
        ITmAnalogService SetOwner(Document owner);

        Task OpenAlarms(
            TmAnalog tmAnalog,
            Func<Task> onTechParametersUpdated = null);

        Task UpdateAlarmValue(TmAlarmValue alarm);

        Task UpdateAnalogTechParameters(
            TmAnalog tmAnalog,
            Func<Task> onTechParametersUpdated = null);
    }
}
