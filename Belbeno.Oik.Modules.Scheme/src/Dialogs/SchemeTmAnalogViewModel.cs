/*
 * Drives a dialog that shows one analog telemetry value on a scheme and lets the user set it
 * manually, block it, teleregulate it or open its archive, chart, report and alarms. The caller
 * sets the owner first, which reads the user's permissions and display settings. It then sets the
 * input analog and calls Prepare, which looks up the channel and RTU names through the data API.
 * While the dialog is active, a nested background service polls every two seconds to refresh the
 * teleregulation script conditions and the permit flag. Most commands pass the current TmAnalog to
 * SchemeTmService or ITmAnalogService and leave the work to them.
 */
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    /// <summary>
    /// Exported through MEF under ISchemeTmAnalog; NonShared means each import gets a new instance,
    /// so each dialog keeps its own analog, permissions and polling loop.
    /// </summary>
    [Export(typeof(ISchemeTmAnalog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeTmAnalogViewModel :
        Document,
        ISchemeTmAnalog
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        private readonly SchemeTmService _schemeTmService;
        private readonly ITmAnalogService _tmAnalogService;
        private readonly IUserService _userService;

        /// <summary>
        /// Set by SetOwner and null until then; it supplies the document group for permission
        /// checks, shows toasts and receives the refresh callbacks.
        /// </summary>
        private ISchemeSvgCimDocument _owner;

        private TmAnalog tmAnalog;
        private string tmChannelName;
        private string tmRtuName;

        private bool canUserAnalogManually;
        private bool canUserBlockManually;
        private bool canUserTeleregulate;
        private bool canUserOverrideScript;
        private bool isTeleregulateAllowedByScript;

        private bool isTmAddrVisible;
        private bool isTmChangeTimeVisible;
        private bool isTmValueFlagsCompactForm;
        private bool isSetTmTagBackdateVisible;

        /// <summary>
        /// Replaced by a new instance on every activation and stopped on deactivation.
        /// </summary>
        private UpdateService _updateService;
        /// <summary>
        /// Delay in milliseconds between two polling passes of UpdateService.
        /// </summary>
        private const int UpdateInterval = 2_000;

        public override DialogOptions GetDialogOptions()
        {
            return SchemeDialogOptions.Default;
        }

        public TmAnalog TmAnalog
        {
            get => tmAnalog;
            private set
            {
                // Setting a value equal by == to the current one raises no change notification.
                if (tmAnalog == value)
                {
                    return;
                }

                tmAnalog = value;
                OnPropertyChanged(nameof(TmAnalog));
            }
        }

        public string TmChannelName
        {
            get => tmChannelName;
            private set
            {
                // Ordinal comparison, so names differing only in case still notify, and null
                // equals null.
                if (string.Equals(tmChannelName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                tmChannelName = value;
                OnPropertyChanged(nameof(TmChannelName));
            }
        }

        public string TmRtuName
        {
            get => tmRtuName;
            private set
            {
                if (string.Equals(tmRtuName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                tmRtuName = value;
                OnPropertyChanged(nameof(TmRtuName));
            }
        }

        public bool CanUserSetAnalogManually
        {
            get => canUserAnalogManually;
            private set
            {
                if (canUserAnalogManually == value)
                {
                    return;
                }

                canUserAnalogManually = value;
                OnPropertyChanged(nameof(CanUserSetAnalogManually));
            }
        }
        public bool CanUserBlockManually
        {
            get => canUserBlockManually;
            private set
            {
                if (canUserBlockManually == value)
                {
                    return;
                }

                canUserBlockManually = value;
                OnPropertyChanged(nameof(CanUserBlockManually));
            }
        }

        public bool CanUserTeleregulate
        {
            get => canUserTeleregulate;
            private set
            {
                if (canUserTeleregulate == value)
                {
                    return;
                }

                canUserTeleregulate = value;
                OnPropertyChanged(nameof(CanUserTeleregulate));
            }
        }
        public bool CanUserOverrideScript
        {
            get => canUserOverrideScript;
            private set
            {
                if (canUserOverrideScript == value)
                {
                    return;
                }

                canUserOverrideScript = value;
                OnPropertyChanged(nameof(CanUserOverrideScript));
            }
        }
        public bool IsTeleregulateAllowedByScript
        {
            get => isTeleregulateAllowedByScript;
            private set
            {
                if (isTeleregulateAllowedByScript == value)
                {
                    return;
                }

                isTeleregulateAllowedByScript = value;
                OnPropertyChanged(nameof(IsTeleregulateAllowedByScript));
            }
        }

        public bool IsTmAddrVisible
        {
            get => isTmAddrVisible;
            private set
            {
                if (isTmAddrVisible == value)
                {
                    return;
                }

                isTmAddrVisible = value;
                OnPropertyChanged(nameof(IsTmAddrVisible));
            }
        }
        public bool IsTmChangeTimeVisible
        {
            get => isTmChangeTimeVisible;
            private set
            {
                if (isTmChangeTimeVisible == value)
                {
                    return;
                }

                isTmChangeTimeVisible = value;
                OnPropertyChanged(nameof(IsTmChangeTimeVisible));
            }
        }
        public bool IsTmValueFlagsCompactForm
        {
            get => isTmValueFlagsCompactForm;
            private set
            {
                if (isTmValueFlagsCompactForm == value)
                {
                    return;
                }

                isTmValueFlagsCompactForm = value;
                OnPropertyChanged(nameof(IsTmValueFlagsCompactForm));
            }
        }
        public bool IsSetTmTagBackdateVisible
        {
            get => isSetTmTagBackdateVisible;
            private set
            {
                if (isSetTmTagBackdateVisible == value)
                {
                    return;
                }

                isSetTmTagBackdateVisible = value;
                OnPropertyChanged(nameof(IsSetTmTagBackdateVisible));
            }
        }

        /// <summary>
        /// Read once from the application settings in the constructor and fixed for the dialog's
        /// lifetime.
        /// </summary>
        public bool UseSchemeBoldValues { get; }

        /// <summary>
        /// Filled by the polling loop with the conditions the teleregulation script returned on its
        /// last check.
        /// </summary>
        public IObservableCollection<TmControlScriptCondition> ScriptConditions { get; }

        [ImportingConstructor]
        public SchemeTmAnalogViewModel(
            IInfrastructure infr,
            IShell shell,
            IUserService userService,
            IOikDataApi api,
            SchemeTmService schemeTmService,
            ITmAnalogService tmAnalogService)
        {
            _infr = infr;
            _shell = shell;
            _api = api;
            _schemeTmService = schemeTmService;
            _tmAnalogService = tmAnalogService;
            _userService = userService;

            ScriptConditions = new BindableCollection<TmControlScriptCondition>();

            UseSchemeBoldValues = _infr.DataContext.GetAppSettings().UseSchemeBoldValues;
        }

        /// <summary>
        /// Must run before SetInput, Prepare or any command, since they use _owner and the services
        /// it configures. Teleregulation and manual setting are checked against the owner's
        /// DocGroupId; blocking and script override are checked without a group. The cast throws
        /// InvalidCastException if the owner is not a Document. Returns this so calls can be
        /// chained.
        /// </summary>
        public ISchemeTmAnalog SetOwner(ISchemeSvgCimDocument owner)
        {
            _owner = owner;
            _schemeTmService.SetOwner(owner);
            _tmAnalogService.SetOwner((Document)owner);

            CanUserTeleregulate = _userService.CanTeleregulate(_owner.DocGroupId);
            CanUserSetAnalogManually = _userService.CanSetAnalogManually(_owner.DocGroupId);
            CanUserBlockManually = _userService.CanBlockManually();

            // Also used by the polling loop, where it lets the user teleregulate even when the
            // script denies it.
            CanUserOverrideScript = _userService.CanOverrideControlScript();

            // Display flags come from per-user settings, while the backdate option below comes
            // from application-wide settings.
            var userSettings = _infr.DataContext.GetUserSettings();
            IsTmAddrVisible = userSettings.IsSchemeTmAddrVisible;
            IsTmChangeTimeVisible = userSettings.IsSchemeTmChangeTimeVisible;
            IsTmValueFlagsCompactForm = userSettings.IsSchemeTmValueFlagsCompactForm;

            var appSettings = _infr.DataContext.GetAppSettings();
            IsSetTmTagBackdateVisible = appSettings.IsSetTmTagBackdateVisible;

            return this;
        }

        /// <summary>
        /// Must run before Prepare and activation, because both read TmAnalog without a null check.
        /// </summary>
        public ISchemeTmAnalog SetInput(TmAnalog analog)
        {
            TmAnalog = analog;
            return this;
        }

        /// <summary>
        /// The first tuple item of TmAddr is used as the channel and the second as the RTU. The RTU
        /// name needs both, since RTU numbers are looked up within a channel. The two lookups run
        /// one after the other.
        /// </summary>
        public async Task Prepare()
        {
            var tmParts = TmAnalog.TmAddr.GetTuple();
            var ch = tmParts.Item1;
            var rtu = tmParts.Item2;

            TmChannelName = await _api.GetChannelName(ch);
            TmRtuName = await _api.GetRtuName(ch, rtu);
        }

        /// <summary>
        /// Starts the polling loop without awaiting it, so activation does not wait for the first
        /// update.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            _updateService = new UpdateService(this);
            _updateService.StartAsync(); 
        }

        /// <summary>
        /// Stops polling before the base deactivation runs.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            _updateService.StopAsync();
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Command method called from the view; the service handles the input and the write for the
        /// current analog.
        /// </summary>
        public async void SetAnalogManually()
        {
            await _schemeTmService.SetAnalogManually(TmAnalog);
        }

        public async void SetAnalogBackdateManually()
        {
            await _schemeTmService.SetAnalogBackdateManually(TmAnalog);
        }
        /// <summary>
        /// Permission is checked here before any API call. Without it, the owner shows an error
        /// toast and no flag request is sent.
        /// </summary>
        public async void ToggleAnalogFlagManuallyBlocked()
        {
            if (!CanUserBlockManually)
            {
                _owner.ShowToastError("Недостаточно прав для блокировки измерения");
                return;
            }

            await ToggleAnalogFlag(TmFlags.ManuallyBlocked);
        }

        /// <summary>
        /// The choice uses the flag state held in the local TmAnalog. For example, if
        /// ManuallyBlocked is already set, the call clears it; otherwise it sets it.
        /// </summary>
        private async Task ToggleAnalogFlag(TmFlags flag)
        {
            if (TmAnalog.HasFlag(flag))
            {
                await _api.ClearTagFlags(TmAnalog, flag);
            }
            else
            {
                await _api.SetTagFlags(TmAnalog, flag);
            }
        }

        /// <summary>
        /// The four teleregulation commands pass the current analog to SchemeTmService, which
        /// performs the step, code or value command.
        /// </summary>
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

        /// <summary>
        /// Opens a new shell tab keyed by the analog's telemetry address; the chart command does
        /// the same.
        /// </summary>
        public void OpenEventsArchive()
        {
            _shell.OpenEventsArchiveInNewTab(TmAnalog.TmAddr);
        }

        public void OpenChart()
        {
            _shell.OpenChartInNewTab(TmAnalog.TmAddr);
        }

        public async void OpenReport()
        {
            await _shell.OpenReportInNewTab(TmAnalog.TmAddr);
        }

        /// <summary>
        /// The callback makes the owner refresh its telemetry info; the service decides whether and
        /// when to call it.
        /// </summary>
        public async void OpenAlarms()
        {
            await _tmAnalogService.OpenAlarms(TmAnalog, () => _owner.UpdateTelemetryInfo());
        }
        public async void UpdateAnalogTechParameters()
        {
            await _tmAnalogService.UpdateAnalogTechParameters(TmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        /// <summary>
        /// One polling pass, called by UpdateService every UpdateInterval.
        /// </summary>
        private async Task Update()
        {
            await UpdateTeleregulateScriptConditions();
        }

        private async Task UpdateTeleregulateScriptConditions()
        {
            // Analogs without teleregulation skip the API call, so the conditions stay empty and
            // IsTeleregulateAllowedByScript keeps its last value, false by default.
            if (!TmAnalog.HasTeleregulation)
            {
                return;
            }

            var (isPermit, conditions) = await _api.CheckTeleregulationScript(TmAnalog);

            // Cleared and refilled on each pass so the list shows only the latest result; a null
            // list from the API counts as empty.
            ScriptConditions.Clear();
            ScriptConditions.AddRange(conditions ?? []);
            // For example, if the script returns isPermit false but the user may override scripts,
            // the flag is still true.
            IsTeleregulateAllowedByScript = isPermit || CanUserOverrideScript;
        }

        /// <summary>
        /// Background loop owned by one view model; it holds a back reference to call the private
        /// Update method.
        /// </summary>
        private class UpdateService : Oik.Tm.Services.BackgroundService
        {
            private readonly SchemeTmAnalogViewModel _owner;

            public UpdateService(SchemeTmAnalogViewModel owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Cancellation is checked before each pass. A stop request during the delay ends
            /// Task.Delay with a TaskCanceledException instead of waiting out the full 2000 ms.
            /// </summary>
            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    await _owner.Update();
                    await Task.Delay(UpdateInterval, stoppingToken);
                }
            }
        }
    }
}
