/*
 * Backs a scheme dialog for one analog telemetry value. It shows the value with its channel and
 * RTU names, exposes user rights and display settings, and forwards manual entry, blocking,
 * teleregulation and navigation commands. SetOwner reads the rights and settings and hands the
 * owner to SchemeTmService, and SetInput stores the value. SetInput must run before Prepare,
 * activation and the commands that dereference TmAnalog. While the document is active, a nested
 * background loop polls the teleregulation script every two seconds and refreshes ScriptConditions
 * and IsTeleregulateAllowedByScript.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmAnalog;

using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;


[RegularDocumentAttribute(
    FactoryId = 104,
    DocumentType = typeof(ISchemeTmAnalogDocument),
    FactoryName = "Измерение на схеме")]
[Export(typeof(ISchemeTmAnalogDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeTmAnalogDocumentViewModel : Document, ISchemeTmAnalogDocument
{
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private readonly IOikDataApi _api;
    private readonly SchemeTmService _schemeTmService;
    private readonly IUserService _userService;
    private ISchemeSvgDocument? _owner;
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

    public TmAnalog? TmAnalog
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public string? TmChannelName
    {
        get;
        private set
        {
            if (string.Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public string? TmRtuName
    {
        get;
        private set
        {
            if (string.Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool CanUserSetAnalogManually
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool CanUserBlockManually
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool CanUserTeleregulate
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool CanUserOverrideScript
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    #region TmControlInfo
    /// <summary>
    /// This flag is false until the polling loop has run for an analog value that has
    /// teleregulation.
    /// </summary>
    public bool IsTeleregulateAllowedByScript
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The view reads this collection live: each poll replaces its whole contents.
    /// </summary>
    public IObservableCollection<TmControlScriptCondition> ScriptConditions
    {
        get;
    }
    #endregion

    #region SchemeSettings
    public bool IsTmAddrVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsTmChangeTimeVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsTmValueFlagsCompactForm
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsSetTmTagBackdateVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool UseSchemeBoldValues { get; }
    #endregion

    [ImportingConstructor]
    public SchemeTmAnalogDocumentViewModel(
        IInfrastructure infr,
        IShell shell,
        IUserService userService,
        IOikDataApi api,
        SchemeTmService schemeTmService)
    {
        _infr = infr;
        _shell = shell;
        _api = api;
        _schemeTmService = schemeTmService;
        _userService = userService;
        // The collection is created once and never replaced, so bindings to ScriptConditions stay
        // attached across polls.
        ScriptConditions = new BindableCollection<TmControlScriptCondition>();
        UseSchemeBoldValues = _infr.DataContext.GetAppSettings().UseSchemeBoldValues;
    }

    public ISchemeTmAnalogDocument SetOwner(ISchemeSvgDocument owner)
    {
        _owner = owner;
        // The service receives the same owner, so the commands delegated to it work against the
        // same scheme document.
        _schemeTmService.SetOwner(owner);
        // Teleregulation and manual value entry are checked against the owner's DocGroupId, while
        // blocking and script override are checked without a group.
        CanUserTeleregulate = _userService.CanTeleregulate(_owner.DocGroupId);
        CanUserSetAnalogManually = _userService.CanSetAnalogManually(_owner.DocGroupId);
        CanUserBlockManually = _userService.CanBlockManually();
        CanUserOverrideScript = _userService.CanOverrideControlScript();

        var userSettings = _infr.DataContext.GetUserSettings();
        IsTmAddrVisible = userSettings.IsSchemeTmAddrVisible;
        IsTmChangeTimeVisible = userSettings.IsSchemeTmChangeTimeVisible;
        IsTmValueFlagsCompactForm = userSettings.IsSchemeTmValueFlagsCompactForm;

        // Backdate visibility comes from the application settings, whereas the three toggles above
        // come from the per-user settings.
        var appSettings = _infr.DataContext.GetAppSettings();
        IsSetTmTagBackdateVisible = appSettings.IsSetTmTagBackdateVisible;

        return this;
    }

    public ISchemeTmAnalogDocument SetInput(TmAnalog analog)
    {
        TmAnalog = analog;
        return this;
    }

    public async Task Prepare()
    {
        // Only the channel and RTU parts of the address are used, and each name is awaited in
        // turn.
        var (ch, rtu, _) = TmAnalog!.TmAddr.GetTuple();
        TmChannelName = await _api.GetChannelName(ch);
        TmRtuName = await _api.GetRtuName(ch, rtu);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // Each activation creates a fresh UpdateService, so polling restarts after the document is
        // deactivated and activated again.
        _updateService = new UpdateService(this);
        _updateService.StartAsync();
    }

    protected override void OnDeactivate(bool close)
    {
        // This line expects OnActivate to have run first, because _updateService is set only
        // there.
        _updateService!.StopAsync();
        base.OnDeactivate(close);
    }

    public async void SetAnalogManually()
    {
        await _schemeTmService.SetAnalogManually(TmAnalog);
    }

    public async void SetAnalogBackdateManually()
    {
        await _schemeTmService.SetAnalogBackdateManually(TmAnalog);
    }

    /// <summary>
    /// The rights check happens here rather than in the service; the error toast goes through
    /// _owner, so SetOwner must have been called.
    /// </summary>
    public async void ToggleAnalogFlagManuallyBlocked()
    {
        if (!CanUserBlockManually)
        {
            _owner!.ShowToastError("Недостаточно прав для блокировки измерения");
            return;
        }
        await ToggleAnalogFlag(TmFlags.ManuallyBlocked);
    }

    /// <summary>
    /// The flag is toggled from the local TmAnalog snapshot. For example, if ManuallyBlocked is
    /// currently set, the flag is cleared; otherwise it is set.
    /// </summary>
    private async Task ToggleAnalogFlag(TmFlags flag)
    {
        if (TmAnalog!.HasFlag(flag))
        {
            await _api.ClearTagFlags(TmAnalog, flag);
        }
        else
        {
            await _api.SetTagFlags(TmAnalog, flag);
        }
    }

    public async void TeleregulateByStepUp()
    {
        await _schemeTmService.TeleregulateByStepUp(TmAnalog);
    }

    public async void TeleregulateByStepDown()
    {
        await _schemeTmService.TeleregulateByStepDown(TmAnalog);
    }

    public async void TeleregulateByCode()
    {
        await _schemeTmService.TeleregulateByCode(TmAnalog);
    }

    public async void TeleregulateByValue()
    {
        await _schemeTmService.TeleregulateByValue(TmAnalog);
    }

    public void OpenEventsArchive()
    {
        _shell.OpenEventsArchiveInNewTab(TmAnalog!.TmAddr);
    }

    public void OpenChart()
    {
        _shell.OpenChartInNewTab(TmAnalog!.TmAddr);
    }

    public async void OpenReport()
    {
        await _shell.OpenReportInNewTab(TmAnalog!.TmAddr);
    }

    public async void OpenAlarms()
    {
        await _schemeTmService.OpenAlarms(TmAnalog);
    }

    public async void UpdateAnalogTechParameters()
    {
        await _schemeTmService.UpdateAnalogTechParameters(TmAnalog);
    }

    /// <summary>
    /// The interval is in milliseconds. The delay starts after each update finishes, so updates are
    /// spaced 2 s plus the time an update takes.
    /// </summary>
    private const int UpdateInterval = 2000;
    private UpdateService? _updateService;
    /// <summary>
    /// UpdateService ties a polling loop to the view model's activation lifetime; it holds the
    /// owning view model so that it can call its private Update.
    /// </summary>
    private class UpdateService : BackgroundService
    {
        private readonly SchemeTmAnalogDocumentViewModel _owner;
        public UpdateService(SchemeTmAnalogDocumentViewModel owner)
        {
            _owner = owner;
        }
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Cancelling the token ends the loop, either at this check or by making Task.Delay
            // throw while it waits.
            while (!stoppingToken.IsCancellationRequested)
            {
                await _owner.Update();
                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Update is the single hook the polling loop calls, and it currently refreshes only the script
    /// conditions.
    /// </summary>
    private async Task Update()
    {
        await UpdateTeleregulateScriptConditions();
    }

    private async Task UpdateTeleregulateScriptConditions()
    {
        // If the value has no teleregulation, the check returns early, so the conditions and the
        // permission flag keep their previous values.
        if (!TmAnalog!.HasTeleregulation) return;
        var (controlAllowed, changedConditions) = await _api.CheckTeleregulationScript(TmAnalog);
        // The previous conditions are cleared before the new ones are added, so the list always
        // mirrors the latest check. A null result from the API is treated as an empty list.
        ScriptConditions.Clear();
        ScriptConditions.AddRange(changedConditions ?? []);
        // Script permission can be overridden by a user right. For example, if controlAllowed is
        // false but CanUserOverrideScript is true, teleregulation is still allowed.
        IsTeleregulateAllowedByScript = controlAllowed || CanUserOverrideScript;
    }
}
