/*
 * A view model for a document that lists the alarm settings of one analog measurement on a scheme
 * and opens editors for them. Call SetOwner and SetInput before Update, since Update queries the
 * API for the alarms of Analog and refills Alarms. UpdateAlarm routes an editable alarm by its
 * runtime type to SchemeTmService, which receives the same owner, and closes this document first.
 * The user's right to update alarms is read once, in the constructor.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeAlarms;

using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

[RegularDocument(FactoryId = 109, FactoryName = "Уставки измерения на схеме", DocumentType = typeof(ISchemeAlarmsDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ISchemeAlarmsDocument))]
public sealed class SchemeAlarmsDocumentViewModel : Document, ISchemeAlarmsDocument
{

    private readonly IOikDataApi _api;
    private readonly SchemeTmService _schemeTmService;
    private ISchemeSvgDocument _owner;
    private TmAnalog _analog;

    public override DialogOptions GetDialogOptions()
    {
        return SchemeDialogOptions.Default;
    }

    public TmAnalog Analog
    {
        get => _analog;
        private set
        {
            // Skipping equal values avoids a redundant Analog change notification.
            if (_analog == value)
                return;
            _analog = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Analog)));
        }
    }

    public IObservableCollection<TmAlarm> Alarms { get; }

    /// <summary>
    /// This is read once at construction and never refreshed for the life of the document.
    /// </summary>
    public bool CanUserUpdateAlarms { get; }

    /// <summary>
    /// Computed from the collection with no notification of its own; Update raises the change
    /// after it refills Alarms.
    /// </summary>
    public bool HasAlarms
    {
        get
        {
            return Alarms.Count > 0;
        }
    }

    [ImportingConstructor]
    public SchemeAlarmsDocumentViewModel(IUserService userService, IOikDataApi api, SchemeTmService schemeTmService)
    {
        _api = api;
        _schemeTmService = schemeTmService;
        DisplayName = "Уставки";

        Alarms = new BindableCollection<TmAlarm>();
        CanUserUpdateAlarms = userService.CanUpdateAlarms();
    }

    public ISchemeAlarmsDocument SetOwner(ISchemeSvgDocument owner)
    {
        _owner = owner;
        // The TM service gets the same owner, so the edits it starts act on this scheme.
        _schemeTmService.SetOwner(owner);
        return this;
    }

    public ISchemeAlarmsDocument SetInput(TmAnalog analog)
    {
        Analog = analog;
        // A null analog throws here on Analog.Name.
        DisplayName = "Уставки " + Analog.Name;
        return this;
    }

    public async Task Update()
    {
        var alarms = await _api.GetAnalogAlarms(Analog);
        // A null result keeps the previous list, and HasAlarms is not re-raised.
        if (alarms == null)
            return;
        Alarms.Clear();
        Alarms.AddRange(alarms);
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasAlarms)));
    }

    public async void UpdateAlarm(TmAlarm alarm)
    {
        if (alarm.IsEditable)
        {
            if (alarm is TmAlarmValue value)
            {
                // The document closes before the edit is awaited, so the editor runs after this
                // document has gone.
                TryClose(true);
                await _schemeTmService.UpdateAlarmValue(value);
                return;
            }
            if (alarm is TmAlarmZonal zone)
            {
                TryClose(true);
                // Zonal alarms are edited through their analog's technical parameters, not as a
                // single value.
                await _schemeTmService.UpdateAnalogTechParameters(zone.TmAnalog);
                return;
            }
        }
        // This is reached for non-editable alarms and for editable ones of any other type.
        _owner.ShowToastError("Невозможно редактировать данный тип уставок");
    }
}
