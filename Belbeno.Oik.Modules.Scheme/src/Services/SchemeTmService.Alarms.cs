using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Scheme.Services
{
    /// <summary>The measurement's alarms and technical parameters, as the scheme's pop-ups open them.</summary>
    public partial class SchemeTmService
    {
        /// <summary>
        /// Opens the scheme's list of the measurement's alarms (109); a measurement with none gets a
        /// toast instead of an empty window.
        /// </summary>
        public async Task OpenAlarms(TmAnalog tmAnalog)
        {
            if (tmAnalog == null) return;
            var doc = _infr.MakeDocumentByIoC<ISchemeAlarmsDocument>().SetOwner(_owner).SetInput(tmAnalog);
            await doc.Update();
            if (doc.HasAlarms)
                await _owner.PrepareModalService().ShowAsync(doc);
            else
                _owner.ShowToast($"Отсутствуют уставки для {tmAnalog.Name}");
        }

        public Task UpdateAlarmValue(TmAlarmValue alarm) =>
            AnalogService().UpdateAlarmValue(alarm);

        /// <summary>After a change the owner scheme reloads its telemetry info.</summary>
        public Task UpdateAnalogTechParameters(TmAnalog tmAnalog) =>
            AnalogService().UpdateAnalogTechParameters(tmAnalog, _owner.UpdateTelemetryInfo);

        private ITmAnalogService AnalogService() =>
            IoC.Get<ITmAnalogService>().SetOwner((Document)_owner);
    }
}
