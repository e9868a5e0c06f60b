/*
 * Dialog model that lists the alarms of one analog and routes the editing of a chosen alarm.
 * Callers set the owner and the analog through the chainable SetOwner and SetInput, then call
 * Update to fetch alarms from IOikDataApi. UpdateAlarm closes this dialog and hands value alarms
 * and zonal alarms to ITmAnalogService; any other case is reported as a toast on the owner.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace AppBaseNs.Ui.Dialogs.TmAnalogAlarms
{
    [Export(typeof(ITmAnalogAlarms))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmAnalogAlarmsViewModel : Document, ITmAnalogAlarms
    {
        private readonly IOikDataApi _api;
        private readonly ITmAnalogService _tmAnalogService;
        private Document _owner;
        private Func<Task> _onTechParametersUpdated;

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenClickOutside = true };
        }

        public TmAnalog Analog { get; private set; }

        public IObservableCollection<TmAlarm> Alarms { get; }

        public bool CanUserUpdateAlarms { get; }

        public bool HasAlarms => Alarms.Count > 0;

        [ImportingConstructor]
        public TmAnalogAlarmsViewModel(IUserService userService, IOikDataApi api, ITmAnalogService tmAnalogService)
        {
            _api = api;
            _tmAnalogService = tmAnalogService;

            DisplayName = "Уставки";

            Alarms = new BindableCollection<TmAlarm>();
            // Checked once at construction; later permission changes are not reflected.
            CanUserUpdateAlarms = userService.CanUpdateAlarms();
        }

        public ITmAnalogAlarms SetOwner(Document owner, Func<Task> onTechParametersUpdated = null)
        {
            _owner = owner;
            _onTechParametersUpdated = onTechParametersUpdated;

            _tmAnalogService.SetOwner(owner);

            return this;
        }

        public ITmAnalogAlarms SetInput(TmAnalog analog)
        {
            Analog = analog;
            DisplayName = $"Уставки {Analog.Name}";

            return this;
        }

        public async Task Update()
        {
            var data = await _api.GetAnalogAlarms(Analog);
            // A null result keeps the current list; otherwise the list is replaced wholesale.
            if (data is null)
                return;

            Alarms.Clear();
            Alarms.AddRange(data);
        }

        public async void UpdateAlarm(TmAlarm alarm)
        {
            if (alarm.IsEditable)
            {
                switch (alarm)
                {
                    case TmAlarmValue tmAnalogValueAlarm:
                        // Closes with true before awaiting the service, so this dialog does not
                        // stay open during the edit.
                        TryClose(true);

                        await _tmAnalogService.UpdateAlarmValue(tmAnalogValueAlarm);
                        break;
                    case TmAlarmZonal tmAnalogZonalAlarm:
                        TryClose(true);

                        // Zonal alarms are edited through the analog's tech parameters, with the
                        // callback given to SetOwner passed along; it is null when SetOwner was
                        // called without one.
                        await _tmAnalogService.UpdateAnalogTechParameters(tmAnalogZonalAlarm.TmAnalog, _onTechParametersUpdated);
                        break;
                    default:
                        // _owner must have been set through SetOwner for this toast.
                        _owner.ShowToastError("Невозможно редактировать данный тип уставок");
                        break;
                }
            }
            else
                _owner.ShowToastError("Невозможно редактировать данный тип уставок");
        }
    }
}
