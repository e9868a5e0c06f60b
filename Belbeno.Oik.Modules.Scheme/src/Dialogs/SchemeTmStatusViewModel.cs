/*
 * Backs the status dialog for one telemetry status signal, exposing its object, channel and RTU
 * names, related bindings, user permissions and display settings as change-notifying properties.
 * The caller configures it through the fluent SetOwner, SetInput, SetTob and SetHasPlacards
 * methods, then awaits Prepare and PrepareBindings before the window is shown. While polling is
 * active, a nested background loop re-checks the telecontrol script conditions and the enabled
 * state of calculation-script buttons every 2000 ms. Deactivation and Suspend stop that loop and
 * close the video. Commands pass the signal to the data API, the scheme and analog services, the
 * shell or the owning document.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using TmAnalog = Belbeno.Oik.Tm.Interfaces.TmAnalog;
using TmTag = Belbeno.Oik.Tm.Interfaces.TmTag;
using Action = System.Action;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    /// <summary>
    /// ViewModel окна состояния ТС
    /// </summary>
    [Export(typeof(ISchemeTmStatus))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeTmStatusViewModel : Document,
        ISchemeTmStatus
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        private readonly SchemeTmService _schemeTmService;
        private readonly ITmAnalogService _tmAnalogService;
        private readonly IUserService _userService;
        /// <summary>
        /// Set only by SetOwner. Permissions, script checks, toasts and most commands dereference
        /// it, so SetOwner must run before any of them.
        /// </summary>
        private ISchemeSvgCimDocument _owner;
        /// <summary>
        /// Assigned in OnViewLoaded. The video start, close and dispose calls in the polling
        /// methods go through it.
        /// </summary>
        private ISchemeTmStatusView _view;
        private TmStatus _tmStatus;
        private Tob _tob;
        private string _tmChannelName;
        private string _tmRtuName;
        /// <summary>
        /// Status tag of the first binding marked as an operational lock, or null when there is
        /// none; HasOperLock is derived from it.
        /// </summary>
        private TmStatus _operLock;
        private Guid _operLockDocumentId;
        private string _operLockDocumentName;
        private TmStatus _emergencyDelock;
        /// <summary>
        /// The permission fields below are filled once from the user service in SetOwner and are
        /// not refreshed later.
        /// </summary>
        private bool _canUserSwitchStatusManually;
        private bool _canUserBlockManually;
        private bool _canUserTelecontrol;
        private bool _canUserOverrideScript;
        private bool _canUserSwitchStatusFlag;
        private bool _isTelecontrolAllowedByScript;
        private bool _hasPlacards;

        /// <summary>
        /// Display preferences copied from the user settings in SetOwner.
        /// </summary>
        private bool _isTmAddrVisible, _isTmChangeTimeVisible, _isTmValueFlagsCompactForm;
        private bool _isSetTmTagBackdateVisible;
        private bool _leaveTmStatusWindowOpenAfterTelecontrol;

        private Uri _videoUri;
        private string _videoName;

        private bool _isVideoLoading;
        private string _videoErrorMessage;
        private double _videoContainerWidth;
        private double _videoContainerHeight;

        public override DialogOptions GetDialogOptions()
        {
            return SchemeDialogOptions.Default;
        }

        /// <summary>
        /// Asks the base document to start polling before the view has loaded.
        /// </summary>
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.BeforeViewLoaded;

        public TmStatus TmStatus
        {
            get => _tmStatus;
            private set
            {
                // Assigning the same value again raises no change notification; the parameterless
                // NotifyOfPropertyChange reports the calling property's name.
                if (_tmStatus == value) return;
                _tmStatus = value;
                NotifyOfPropertyChange();
            }
        }

        public Tob Tob
        {
            get => _tob;
            private set
            {
                // The static Equals handles null on either side before comparing.
                if (Equals(_tob, value)) return;
                _tob = value;
                NotifyOfPropertyChange();
            }
        }

        public string TmChannelName
        {
            get => _tmChannelName;
            private set
            {
                // Ordinal comparison; two nulls count as equal, so no notification is raised for
                // them.
                if (string.Equals(_tmChannelName, value, StringComparison.Ordinal)) return;
                _tmChannelName = value;
                NotifyOfPropertyChange();
            }
        }

        public string TmRtuName
        {
            get => _tmRtuName;
            private set
            {
                if (string.Equals(_tmRtuName, value, StringComparison.Ordinal)) return;
                _tmRtuName = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Cleared and refilled on every update pass from the telecontrol script check.
        /// </summary>
        public IObservableCollection<TmControlScriptCondition> ScriptConditions { get; }

        public TmStatus OperLockTmStatus
        {
            get => _operLock;
            private set
            {
                if (_operLock == value) return;
                _operLock = value;
                // HasOperLock is computed from this property, so its change is announced here as
                // well.
                NotifyOfPropertyChange(nameof(HasOperLock));
                NotifyOfPropertyChange();
            }
        }

        public Guid OperLockDocumentId
        {
            get => _operLockDocumentId;
            private set
            {
                if (_operLockDocumentId == value) return;
                _operLockDocumentId = value;
                // HasOperLockDocumentId depends on this value, so both names are notified.
                NotifyOfPropertyChange(nameof(HasOperLockDocumentId));
                NotifyOfPropertyChange();
            }
        }

        public string OperLockDocumentName
        {
            get => _operLockDocumentName;
            private set
            {
                if (string.Equals(_operLockDocumentName, value, StringComparison.Ordinal)) return;
                _operLockDocumentName = value;
                NotifyOfPropertyChange();
            }
        }

        public TmStatus EmergencyDelockTmStatus
        {
            get => _emergencyDelock;
            private set
            {
                if (_emergencyDelock == value) return;
                _emergencyDelock = value;
                // Keeps the derived HasEmergencyDelock in step with this value.
                NotifyOfPropertyChange(nameof(HasEmergencyDelock));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Могут ли пользователю назначать принудительно сигналу состояние
        /// </summary>
        public bool CanUserSwitchStatusManually
        {
            get => _canUserSwitchStatusManually;
            private set
            {
                if (_canUserSwitchStatusManually == value) return;
                _canUserSwitchStatusManually = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Могут ли пользователю блокировать ТС вручную
        /// </summary>
        public bool CanUserBlockManually
        {
            get => _canUserBlockManually;
            private set
            {
                if (_canUserBlockManually == value) return;
                _canUserBlockManually = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Может ли пользователь выполнять телеуправление
        /// </summary>
        public bool CanUserTelecontrol
        {
            get => _canUserTelecontrol;
            private set
            {
                if (_canUserTelecontrol == value) return;
                _canUserTelecontrol = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Может ли пользователь переопределить скрипт управления
        /// </summary>
        public bool CanUserOverrideScript
        {
            get => _canUserOverrideScript;
            private set
            {
                if (_canUserOverrideScript == value) return;
                _canUserOverrideScript = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Может ли пользователю назначать статус сигналу
        /// </summary>
        public bool CanUserSwitchStatusFlag
        {
            get => _canUserSwitchStatusFlag;
            private set
            {
                if (_canUserSwitchStatusFlag == value) return;
                _canUserSwitchStatusFlag = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsTelecontrolAllowedByScript
        {
            get => _isTelecontrolAllowedByScript;
            // Recomputed on every update pass; it is also true whenever the user may override the
            // control script.
            private set
            {
                if (_isTelecontrolAllowedByScript == value) return;
                _isTelecontrolAllowedByScript = value;
                NotifyOfPropertyChange();
            }
        }

        public bool HasOperLock => OperLockTmStatus != null;

        /// <summary>
        /// Guid.Empty marks a missing or unparsable lock document identifier.
        /// </summary>
        public bool HasOperLockDocumentId => OperLockDocumentId != Guid.Empty;

        public bool HasEmergencyDelock => EmergencyDelockTmStatus != null;

        public bool IsTmAddrVisible
        {
            get => _isTmAddrVisible;
            private set
            {
                if (_isTmAddrVisible == value) return;
                _isTmAddrVisible = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsTmChangeTimeVisible
        {
            get => _isTmChangeTimeVisible;
            private set
            {
                if (_isTmChangeTimeVisible == value) return;
                _isTmChangeTimeVisible = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsTmValueFlagsCompactForm
        {
            get => _isTmValueFlagsCompactForm;
            private set
            {
                if (_isTmValueFlagsCompactForm == value) return;
                _isTmValueFlagsCompactForm = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsSetTmTagBackdateVisible
        {
            get => _isSetTmTagBackdateVisible;
            private set
            {
                if (_isSetTmTagBackdateVisible == value) return;
                _isSetTmTagBackdateVisible = value;
                NotifyOfPropertyChange();
            }
        }

        public bool LeaveTmStatusWindowOpenAfterTelecontrol
        {
            get => _leaveTmStatusWindowOpenAfterTelecontrol;
            private set
            {
                if (_leaveTmStatusWindowOpenAfterTelecontrol == value) return;
                _leaveTmStatusWindowOpenAfterTelecontrol = value;
                NotifyOfPropertyChange();
            }
        }

        public bool HasPlacards
        {
            get => _hasPlacards;
            private set
            {
                if (_hasPlacards == value) return;
                _hasPlacards = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The collections do not raise this property themselves, so both PrepareBindings paths
        /// notify it explicitly after refilling them.
        /// </summary>
        public bool HasExtraBindings => ExtraDocumentBindings.Count > 0 || ExtraMapPlacemarkBindings.Count > 0 ||
                                        ExtraTmTags.Count > 0;

        public Uri VideoUri
        {
            get => _videoUri;
            private set
            {
                if (_videoUri == value) return;
                _videoUri = value;
                NotifyOfPropertyChange();
            }
        }

        public string VideoName
        {
            get => _videoName;
            private set
            {
                if (string.Equals(_videoName, value, StringComparison.Ordinal)) return;
                _videoName = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsVideoLoading
        {
            get => _isVideoLoading;
            private set
            {
                if (_isVideoLoading == value) return;
                _isVideoLoading = value;
                NotifyOfPropertyChange();
            }
        }

        public string VideoErrorMessage
        {
            get => _videoErrorMessage;
            private set
            {
                if (string.Equals(_videoErrorMessage, value, StringComparison.Ordinal)) return;
                _videoErrorMessage = value;
                NotifyOfPropertyChange();
            }
        }

        public double VideoContainerWidth
        {
            get => _videoContainerWidth;
            private set
            {
                if (_videoContainerWidth == value) return;
                _videoContainerWidth = value;
                NotifyOfPropertyChange();
            }
        }

        public double VideoContainerHeight
        {
            get => _videoContainerHeight;
            private set
            {
                if (_videoContainerHeight == value) return;
                _videoContainerHeight = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Each binding collection below is emptied and refilled by the TobBinding overload of
        /// PrepareBindings.
        /// </summary>
        public IObservableCollection<TmStatusCalcScriptItem> CalcScriptBindings { get; } = 
            new BindableCollection<TmStatusCalcScriptItem>();

        public IObservableCollection<TobBinding> ProcessBindings { get; } =
            new BindableCollection<TobBinding>();

        public IObservableCollection<TobBinding> ExtraDocumentBindings { get; } = 
            new BindableCollection<TobBinding>();

        public IObservableCollection<TobBinding> ExtraMapPlacemarkBindings { get; } = 
            new BindableCollection<TobBinding>();

        public IObservableCollection<TmTag> ExtraTmTags { get; } = new BindableCollection<TmTag>();

        /// <summary>
        /// Tags handed to the owner's side screen, split by their type in OpenSideTmTags.
        /// </summary>
        public IObservableCollection<TmTag> SideTmTags { get; } = new BindableCollection<TmTag>();

        /// <summary>
        /// Replaced by a new instance on every Resume and stopped on deactivation or suspension.
        /// </summary>
        private UpdateService _updateService;

        /// <summary>
        /// Milliseconds to wait after each update pass before the next one starts.
        /// </summary>
        const int UpdateInterval = 2000;

        [ImportingConstructor]
        public SchemeTmStatusViewModel(IInfrastructure infr, IShell shell, IOikDataApi api, 
            SchemeTmService schemeTmService, ITmAnalogService tmAnalogService, IUserService userService)
        {
            _infr = infr;
            _shell = shell;
            _api = api;
            _schemeTmService = schemeTmService;
            _tmAnalogService = tmAnalogService;
            _userService = userService;

            ScriptConditions = new BindableCollection<TmControlScriptCondition>();
        }

        /// <summary>
        /// Besides storing the owner, it passes the owner to both services and snapshots
        /// permissions and settings. It must precede PrepareBindings, because that method reads
        /// CanUserTelecontrol.
        /// </summary>
        public ISchemeTmStatus SetOwner(ISchemeSvgCimDocument owner)
        {
            _owner = owner;
            _schemeTmService.SetOwner(owner);
            // The owner must also be a Document, otherwise this cast throws InvalidCastException.
            _tmAnalogService.SetOwner((Document)owner);

            CanUserTelecontrol = _userService.CanTelecontrol(_owner.DocGroupId);
            CanUserBlockManually = _userService.CanBlockManually();
            CanUserSwitchStatusManually = _userService.CanSwitchStatusManually(_owner.DocGroupId);
            CanUserOverrideScript = _userService.CanOverrideControlScript();
            // Same check as CanUserSwitchStatusManually, so the two flags always hold equal
            // values.
            CanUserSwitchStatusFlag = _userService.CanSwitchStatusManually(_owner.DocGroupId);

            // Settings are read once; later changes are seen only if SetOwner is called again.
            var userSettings = _infr.DataContext.GetUserSettings();
            IsTmAddrVisible = userSettings.IsSchemeTmAddrVisible;
            IsTmChangeTimeVisible = userSettings.IsSchemeTmChangeTimeVisible;
            IsTmValueFlagsCompactForm = userSettings.IsSchemeTmValueFlagsCompactForm;
            LeaveTmStatusWindowOpenAfterTelecontrol = userSettings.LeaveTmStatusWindowOpenAfterTelecontrol;

            var appSettings = _infr.DataContext.GetAppSettings();
            IsSetTmTagBackdateVisible = appSettings.IsSetTmTagBackdateVisible;

            return this;
        }

        /// <summary>
        /// The signal set here is used by Prepare, every update pass and most commands, so it must
        /// be set before them.
        /// </summary>
        public ISchemeTmStatus SetInput(TmStatus status)
        {
            TmStatus = status;
            return this;
        }

        public ISchemeTmStatus SetTob(Tob tob)
        {
            Tob = tob;
            return this;
        }

        public ISchemeTmStatus SetHasPlacards(bool hasPlacards)
        {
            HasPlacards = hasPlacards;
            return this;
        }

        protected override void OnViewLoaded(object view)
        {
            // If the view does not implement ISchemeTmStatusView, _view becomes null and the next
            // line throws.
            _view = view as ISchemeTmStatusView;
            _view.OnModelLoaded(this);
            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Предварительное подготовка модели, в том числе асинхронные действия с Api,
        /// которые выполняются до отображения окна
        /// </summary>
        public async Task Prepare()
        {
            // Splits the address into channel and RTU and ignores the third part. Both names are
            // fetched one after the other.
            var (ch, rtu, _) = TmStatus.TmAddr.GetTuple();
            TmChannelName = await _api.GetChannelName(ch);
            TmRtuName = await _api.GetRtuName(ch, rtu);
        }

        /// <summary>
        /// Подготовка специальных привязок (устройств)
        /// </summary>
        /// <remarks>
        /// Здесь используются классы локальной базы данных
        /// </remarks>
        public async Task PrepareBindings(List<TobBinding> bindings)
        {
            // All six collections are cleared first, so a repeated call replaces the previous
            // bindings instead of appending to them.
            CalcScriptBindings.Clear();
            ProcessBindings.Clear();
            ExtraDocumentBindings.Clear();
            ExtraMapPlacemarkBindings.Clear();
            ExtraTmTags.Clear();
            SideTmTags.Clear();

            // With no bindings, every single-value field returns to its empty state. The
            // collections are already empty from the clearing above.
            if (bindings == null || bindings.Count == 0)
            {
                OperLockTmStatus = null;
                OperLockDocumentId = Guid.Empty;
                OperLockDocumentName = string.Empty;
                EmergencyDelockTmStatus = null;
                VideoName = string.Empty;
                VideoUri = null;

                NotifyOfPropertyChange(() => HasExtraBindings);
                return;
            }

            // Takes the first binding flagged as a lock; the as-cast yields null when its tag is
            // not a TmStatus.
            OperLockTmStatus = bindings.FirstOrDefault(b => b.IsOperLock)?.TmTag as TmStatus;

            var operLockDocument = bindings.FirstOrDefault(b => b.BindingType == TobBindingType.OperLockDocument);
            // The binding value must parse as a Guid. For example, a value of "abc" leaves the id
            // as Guid.Empty and the name empty, so OpenOperLockDocument does nothing.
            if (operLockDocument != null && Guid.TryParse(operLockDocument.Value, out var operLockDocumentId))
            {
                OperLockDocumentId = operLockDocumentId;
                OperLockDocumentName = operLockDocument.Name;
            }
            else
            {
                OperLockDocumentId = Guid.Empty;
                OperLockDocumentName = string.Empty;
            }

            EmergencyDelockTmStatus = bindings.FirstOrDefault(b => b.IsEmergencyDelock)?.TmTag as TmStatus;

            var videoCamera = bindings.FirstOrDefault(b => b.BindingType == TobBindingType.VideoCameraUrl);

            // The video is configured only for a non-empty value. The Uri constructor throws
            // UriFormatException for a string that is not an absolute URI.
            if (!string.IsNullOrEmpty(videoCamera?.Value))
            {
                VideoName = videoCamera.Name;
                VideoUri = new Uri(videoCamera.Value);
            }
            else
            {
                VideoName = string.Empty;
                VideoUri = null;
            }
                
            ExtraDocumentBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.ExtraDocument));
            ProcessBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.SchemeProcess));

            // && binds tighter than ||, so CalcScript bindings are always included, while
            // SchemeProcessScript bindings are included only when the user may telecontrol.
            CalcScriptBindings.AddRange(bindings
                .Where(b => b.BindingType == TobBindingType.CalcScript ||
                            b.BindingType == TobBindingType.SchemeProcessScript && CanUserTelecontrol)
                .Select(b => new TmStatusCalcScriptItem(b)));

            ExtraMapPlacemarkBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.MapPlacemark));
            // Bindings without a tag are skipped in both tag lists.
            ExtraTmTags.AddRange(bindings
                .Where(b => b.BindingType == TobBindingType.TmTag && b.TmTag != null).Select(b => b.TmTag));
            SideTmTags.AddRange(bindings
                .Where(b => b.BindingType == TobBindingType.SideTmTag && b.TmTag != null).Select(b => b.TmTag));

            NotifyOfPropertyChange(() => HasExtraBindings);
        }

        /// <summary>
        /// Подготовка специальных привязок (устройств)
        /// </summary>
        /// <remarks>
        /// Здесь используются классы cim-модели
        /// </remarks>
        public async Task PrepareBindings(List<CimBinding> bindings)
        {
            // Unlike the other overload, this one never touches the collections or the video
            // fields. From a non-empty list it sets only the lock and delock statuses and leaves
            // the lock document fields as they were.
            if (bindings == null || bindings.Count == 0)
            {
                OperLockTmStatus = null;
                OperLockDocumentId = Guid.Empty;
                OperLockDocumentName = string.Empty;
                EmergencyDelockTmStatus = null;

                NotifyOfPropertyChange(() => HasExtraBindings);
                return;
            }

            OperLockTmStatus = bindings.FirstOrDefault(b => b.IsOperLock)?.TmTag as TmStatus;
            EmergencyDelockTmStatus = bindings.FirstOrDefault(b => b.IsEmergencyDelock)?.TmTag as TmStatus;
        }

        #region Polling

        /// <summary>
        /// Every polling activation goes through Resume, which builds a fresh update loop.
        /// </summary>
        protected override void OnPollingActivated(bool isFirst)
        {
            Resume();
        }

        public override void Resume()
        {
            // StartAsync is not awaited; the loop keeps running on its own until StopAsync cancels
            // it.
            _updateService = new UpdateService(this);
            _updateService.StartAsync();

            // Start video
            if (VideoUri == null) return;
            // Resets the loading state and the container size to zero; NotifyOfVideoLoaded or
            // NotifyOfVideoError completes the state once the view reports back.
            IsVideoLoading = true;
            VideoErrorMessage = string.Empty;
            VideoContainerWidth = 0;
            VideoContainerHeight = 0;
            _view.OpenVideo(VideoUri);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            // Stopping cancels the loop's token, which ends the pending delay and the loop.
            _updateService.StopAsync();

            // Close video
            if (VideoUri == null) return;
            // The last deactivation disposes the player. Earlier deactivations only close it, so a
            // later Resume can reopen it.
            if (isLast)
            {
                _view.CloseVideoAndDispose();
            }
            else
            {
                _view.CloseVideo();
            }
        }

        /// <summary>
        /// Pauses without disposing anything; Resume restarts both the updates and the video.
        /// </summary>
        public override void Suspend()
        {
            _updateService.StopAsync();

            // Pause video
            if (VideoUri == null) return;
            _view.CloseVideo();
        }
        #endregion

        #region Commands

        public async void SwitchStatusManually()
        {
            await _schemeTmService.SwitchStatusManually(TmStatus, Tob);
        }

        public async void SetStatusBackdateManually()
        {
            await _schemeTmService.SetStatusBackdateManually(TmStatus);
        }

        /// <summary>
        /// Only this flag checks a permission here; the level flag toggles below call the API
        /// without any check.
        /// </summary>
        public async void ToggleStatusFlagManuallyBlocked()
        {
            if (!CanUserBlockManually)
            {
                _owner.ShowToastError("Недостаточно прав для блокировки сигнала");
                return;
            }

            await ToggleStatusFlag(TmFlags.ManuallyBlocked);
        }


        public async void ToggleStatusFlag1()
        {
            await ToggleStatusFlag(TmFlags.LevelA);
        }

        public async void ToggleStatusFlag2()
        {
            await ToggleStatusFlag(TmFlags.LevelB);
        }

        public async void ToggleStatusFlag3()
        {
            await ToggleStatusFlag(TmFlags.LevelC);
        }

        public async void ToggleStatusFlag4()
        {
            await ToggleStatusFlag(TmFlags.LevelD);
        }

        /// <summary>
        /// Chooses clear or set from the flags currently held in the local TmStatus object. For
        /// example, with LevelA already present, ToggleStatusFlag1 clears it.
        /// </summary>
        private async Task ToggleStatusFlag(TmFlags flag)
        {
            if (TmStatus.HasFlag(flag))
            {
                await _api.ClearTagFlags(TmStatus, flag);
            }
            else
            {
                await _api.SetTagFlags(TmStatus, flag);
            }
        }

        /// <summary>
        /// After the change on the server, the normal status is read back and stored as a short in
        /// the local object. The two Set methods below follow the same pattern.
        /// </summary>
        public async void ClearNormalStatus()
        {
            await _api.ClearStatusNormal(TmStatus);
            TmStatus.NormalStatus = (short)await _api.GetStatusNormal(TmStatus);
        }

        public async void SetNormalStatusOff()
        {
            await _api.SetStatusNormalOff(TmStatus);
            TmStatus.NormalStatus = (short)await _api.GetStatusNormal(TmStatus);
        }

        public async void SetNormalStatusOn()
        {
            await _api.SetStatusNormalOn(TmStatus);
            TmStatus.NormalStatus = (short)await _api.GetStatusNormal(TmStatus);
        }

        /// <summary>
        /// When the setting asks to keep the window, the service receives a callback that makes the
        /// owner reopen this dialog modally; otherwise it receives null.
        /// </summary>
        public async void Telecontrol()
        {
            await _schemeTmService.Telecontrol(TmStatus, Tob, LeaveTmStatusWindowOpenAfterTelecontrol
                ? () =>
                {
                    _owner.ReOpenModalWindow(this);
                }
                : null);
        }

        public async void OpenOperLockDocument()
        {
            // No lock document was parsed from the bindings, so there is nothing to open.
            if (OperLockDocumentId == Guid.Empty) return;

            await _shell.OpenDocumentInOverview(_owner.PrepareModalService(), OperLockDocumentId, DocumentType.Scheme);
        }
        #endregion

        /// <summary>
        /// Runs once per polling pass: the script conditions come first, then the
        /// calculation-script buttons.
        /// </summary>
        private async Task Update()
        {
            await UpdateTelecontrolScriptConditions();
            UpdateCalcScriptButtons();
        }

        private void UpdateCalcScriptButtons()
        {
            foreach (var item in CalcScriptBindings)
            {
                // The binding value is the script function name that the owner checks and later
                // invokes.
                item.IsEnabled = _owner.IsScriptFunctionEnabled(item.Binding.Value);
            }
        }

        private async Task UpdateTelecontrolScriptConditions()
        {
            // Replaces the condition list completely; a null list from the API is shown as empty.
            var (isTelecontrolAllowedByScript, lockTmTags) = await _api.CheckTelecontrolScript(TmStatus);

            ScriptConditions.Clear();
            ScriptConditions.AddRange(lockTmTags ?? Array.Empty<TmControlScriptCondition>());

            // The override permission allows telecontrol whatever the script reports, while the
            // blocking conditions stay visible.
            IsTelecontrolAllowedByScript = isTelecontrolAllowedByScript || CanUserOverrideScript;
        }

        #region Video

        /// <summary>
        /// Ends the loading state and shows the message both in the window and as a toast before
        /// logging the exception.
        /// </summary>
        public void NotifyOfVideoError(Exception ex)
        {
            IsVideoLoading = false;
            VideoErrorMessage = ex.Message;
            _owner.ShowToastError(ex.Message);

            Logger.Error(ex, "Media Error");
        }

        /// <summary>
        /// Caps the width at 500 and keeps the aspect ratio. For example, 1920x1080 gives an aspect
        /// of 1.78, a width of 500 and a height of 281.25, while 320x240 is kept as is. A height of
        /// 0 gives an infinite aspect and a container height of 0.
        /// </summary>
        public void NotifyOfVideoLoaded(int videoWidth, int videoHeight)
        {
            var aspect = (double)videoWidth / videoHeight;

            VideoContainerWidth = Math.Min(videoWidth, 500);
            VideoContainerHeight = VideoContainerWidth / aspect;
            IsVideoLoading = false;

            Logger.Debug($"Video loaded, display as {VideoContainerWidth}:{VideoContainerHeight}");
        }
        #endregion

        public void InvokeCalcScriptFunction(TmStatusCalcScriptItem item)
        {
            _owner.InvokeScriptFunction(item.Binding.Value);
        }

        public void StartProcess(TobBinding binding)
        {
            _owner.StartProcess(binding.Value);
        }

        public void OpenEventsArchive()
        {
            _shell.OpenEventsArchiveInNewTab(TmStatus.TmAddr);
        }

        public void OpenChart()
        {
            _shell.OpenChartInNewTab(TmStatus.TmAddr);
        }

        public async void OpenReport()
        {
            await _shell.OpenReportInNewTab(TmStatus.TmAddr);
        }

        public void OpenSideTmTags()
        {
            // With no side tags the dialog stays open and nothing is sent.
            if (SideTmTags.Count == 0) return;

            // The tags are split into statuses, analogs and accumulators. Tags of any other type
            // are dropped.
            _owner.ToggleSideScreenTm(SideTmTags.OfType<TmStatus>().ToList(), 
                SideTmTags.OfType<TmAnalog>().ToList(),
                SideTmTags.OfType<TmAccum>().ToList(),
                TmStatus.Name);

            // Closes the dialog after handing the tags to the side screen.
            TryClose(true);
        }

        public async void OpenDocumentInLocation(DocumentOpenLocation location, TobBinding binding)
        {
            // The binding value must be a document Guid; anything else only produces an error
            // toast.
            if (!Guid.TryParse(binding.Value, out var modelId))
            {
                _owner.ShowToastError("Некорректный идентификатор документа");
                return;
            }

            var isSuccess = await TryOpenDocumentInLocation(location, modelId, DocumentType.Scheme,
                _owner.TryGetWorkspaceHolder(), _owner.PrepareModalService());

            if (!isSuccess)
            {
                _owner.ShowToastError("Ошибка: документ не найден в базе");
                return;
            }

            // Only a new tab closes the dialog; other locations leave it open.
            if (location == DocumentOpenLocation.NewTab)
            {
                TryClose(true);
            }
        }

        public void OpenMapPlacemark(TobBinding binding)
        {
            _owner.OpenMapPlacemark(binding.Value);
        }

        public async void AddToQuickList(TmTag tmTag)
        {
            await _shell.AddToQuickTmTagList(tmTag.TmAddr);
        }

        public void OpenEventsArchive(TmTag tmTag)
        {
            _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
        }

        public void OpenChart(TmTag tmTag)
        {
            _shell.OpenChartInNewTab(tmTag.TmAddr);
        }

        public async void OpenReport(TmTag tmTag)
        {
            await _shell.OpenReportInNewTab(tmTag.TmAddr);
        }

        /// <summary>
        /// Variant for extra tags, which have no technical object, so null is passed in place of
        /// the Tob.
        /// </summary>
        public async void SwitchStatusManually(TmStatus tmStatus)
        {
            await _schemeTmService.SwitchStatusManually(tmStatus, null);
        }

        public async void OpenAlarms(TmAnalog tmAnalog)
        {
            // The callback has the owner refresh its telemetry once the alarms dialog is done.
            await _tmAnalogService.OpenAlarms(tmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
        {
            await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        public async void OpenAnalog(TmAnalog tmAnalog)
        {
            await _schemeTmService.OpenAnalog(tmAnalog);
        }

        public async void SetAnalogManually(TmAnalog tmAnalog)
        {
            await _schemeTmService.SetAnalogManually(tmAnalog);
        }

        /// <summary>
        /// Служба обновления вывода окна состояния ТС
        /// </summary>
        private class UpdateService : BackgroundService
        {
            /// <summary>
            /// Its ExtractAsync loop calls the owner's private Update method, so it needs the
            /// owning view model.
            /// </summary>
            private readonly SchemeTmStatusViewModel _owner;

            public UpdateService(SchemeTmStatusViewModel owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// The period is the update time plus 2000 ms. On cancellation, Task.Delay with the
            /// token throws OperationCanceledException, which ends the loop even in the middle of a
            /// wait.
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
