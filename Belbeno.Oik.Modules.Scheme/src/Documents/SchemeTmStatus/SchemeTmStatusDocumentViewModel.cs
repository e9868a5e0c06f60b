/*
 * Backs the dialog for a single status signal on a scheme. It shows the signal's channel and RTU
 * names and sorts the signal's bindings into lists for the view, with an optional video stream. A
 * caller chains SetOwner, SetInput, SetTob and SetHasPlacards, each of which returns the same
 * instance, and then calls Prepare and PrepareBindings to fill names and lists. When polling
 * activates, Resume starts a background loop that rechecks the telecontrol script conditions every
 * 2000 ms, and opens the video if one is bound; deactivation and Suspend stop the loop and close
 * the video. Button and context-menu commands forward to SchemeTmService, IOikDataApi, the shell
 * or the owning scheme document.
 */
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
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmStatus;

[RegularDocument(FactoryId = 103, DocumentType = typeof(ISchemeTmStatusDocument), FactoryName = "Сигнал на схеме")]
[Export(typeof(ISchemeTmStatusDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeTmStatusDocumentViewModel : Document, ISchemeTmStatusDocument
{
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private readonly IOikDataApi _api;
    private readonly SchemeTmService _schemeTmService;
    private readonly IUserService _userService;

    /// <summary>
    /// Set only by SetOwner. Permission checks, toasts, script calls, document opening and the side
    /// screen all go through it, so SetOwner must run before any of them.
    /// </summary>
    private ISchemeSvgDocument _owner;
    /// <summary>
    /// Assigned in OnViewLoaded. Resume, Suspend and polling deactivation call video methods on it
    /// whenever VideoUri is not null.
    /// </summary>
    private SchemeTmStatusDocumentView _view;

    private TmStatus _tmStatus;
    private Tob _tob;
    private string _tmChannelName;
    private string _tmRtuName;
    private TmStatus _operLockTmStatus;
    private Guid _operLockDocumentId;
    private string _operLockDocumentName;
    private TmStatus _emergencyDelockTmStatus;
    private bool _canUserSwitchStatusManually;
    private bool _canUserBlockManually;
    private bool _canUserTelecontrol;
    private bool _canUserOverrideScript;
    private bool _canUserSwitchStatusFlag;
    private bool _isTelecontrolAllowedByScript;
    private bool _isTmAddrVisible;
    private bool _isTmChangeTimeVisible;
    private bool _isTmValueFlagsCompactForm;
    private bool _isSetTmTagBackdateVisible;
    private bool _leaveTmStatusWindowOpenAfterTelecontrol;
    private bool _hasPlacards;
    private Uri _videoUri;
    private string _videoName;
    private bool _isVideoLoading;
    private string _videoErrorMessage;
    private double _videoContainerWidth;
    private double _videoContainerHeight;

    /// <summary>
    /// Replaced with a new instance on every Resume. Suspend and OnPollingDeactivated stop
    /// whichever instance is current.
    /// </summary>
    private UpdateService _updateService;
    /// <summary>
    /// Pause in milliseconds after each update pass. Because the pass itself is awaited first,
    /// passes start at least 2 s apart and never overlap.
    /// </summary>
    private const int UpdateInterval = 2000;

    //===================== document body ==========================

    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

    /// <summary>
    /// With this approach, polling starts through OnPollingActivated, which is where the update
    /// loop and the video get started.
    /// </summary>
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.DeferredUntilForeground;

    public TmStatus TmStatus
    {
        get => _tmStatus;
        private set
        {
            // Like every setter below, this raises PropertyChanged only when the new value
            // differs. Calling SetInput twice with the same object causes no second refresh.
            if (_tmStatus == value)
                return;
            _tmStatus = value;
            OnPropertyChanged(nameof(TmStatus));
        }
    }

    public Tob Tob
    {
        get => _tob;
        private set
        {
            // Compared with Equals instead of ==, so any equality the Tob type defines decides
            // whether a change is raised.
            if (Equals(_tob, value))
                return;
            _tob = value;
            OnPropertyChanged(nameof(Tob));
        }
    }

    public string TmChannelName
    {
        get => _tmChannelName;
        private set
        {
            // Ordinal comparison treats two nulls as equal, so repeated null assignments raise no
            // notification.
            if (string.Equals(_tmChannelName, value, StringComparison.Ordinal))
                return;
            _tmChannelName = value;
            OnPropertyChanged(nameof(TmChannelName));
        }
    }

    public string TmRtuName
    {
        get => _tmRtuName;
        private set
        {
            if (string.Equals(_tmRtuName, value, StringComparison.Ordinal))
                return;
            _tmRtuName = value;
            OnPropertyChanged(nameof(TmRtuName));
        }
    }

    /// <summary>
    /// Cleared and refilled on every update pass from the script check result.
    /// </summary>
    public IObservableCollection<TmControlScriptCondition> ScriptConditions { get; }

    public TmStatus OperLockTmStatus
    {
        get => _operLockTmStatus;
        private set
        {
            if (_operLockTmStatus == value)
                return;
            _operLockTmStatus = value;
            // HasOperLock is computed from this property, so its change is raised here too;
            // without this, bindings to it would go stale.
            OnPropertyChanged(nameof(HasOperLock));
            OnPropertyChanged(nameof(OperLockTmStatus));
        }
    }

    public Guid OperLockDocumentId
    {
        get => _operLockDocumentId;
        private set
        {
            if (_operLockDocumentId == value)
                return;
            _operLockDocumentId = value;
            // HasOperLockDocumentId depends on this value and has no setter of its own, so it is
            // notified alongside it.
            OnPropertyChanged(nameof(HasOperLockDocumentId));
            OnPropertyChanged(nameof(OperLockDocumentId));
        }
    }

    public string OperLockDocumentName
    {
        get => _operLockDocumentName;
        private set
        {
            if (string.Equals(_operLockDocumentName, value, StringComparison.Ordinal))
                return;
            _operLockDocumentName = value;
            OnPropertyChanged(nameof(OperLockDocumentName));
        }
    }

    public TmStatus EmergencyDelockTmStatus
    {
        get => _emergencyDelockTmStatus;
        private set
        {
            if (_emergencyDelockTmStatus == value)
                return;
            _emergencyDelockTmStatus = value;
            // Also raises HasEmergencyDelock, which is derived from this property.
            OnPropertyChanged(nameof(HasEmergencyDelock));
            OnPropertyChanged(nameof(EmergencyDelockTmStatus));
        }
    }

    /// <summary>
    /// PrepareBindings fills this with Script bindings, plus Tts bindings only when the user may
    /// telecontrol.
    /// </summary>
    public IObservableCollection<TobBinding> CalcScriptBindings { get; } = new BindableCollection<TobBinding>();
    public IObservableCollection<TobBinding> ProcessBindings { get; } = new BindableCollection<TobBinding>();

    public IObservableCollection<TobBinding> ExtraDocumentBindings { get; } = new BindableCollection<TobBinding>();
    public IObservableCollection<TobBinding> ExtraMapPlacemarkBindings { get; } = new BindableCollection<TobBinding>();
    public IObservableCollection<TmTag> ExtraTmTags { get; } = new BindableCollection<TmTag>();
    
    /// <summary>
    /// OpenSideTmTags later splits these by runtime type into status, analog and accum lists.
    /// </summary>
    public IObservableCollection<TmTag> SideTmTags { get; } = new BindableCollection<TmTag>();

    /// <summary>
    /// This and the other CanUser flags are set once in SetOwner from the user service. They do not
    /// change while the dialog is open.
    /// </summary>
    public bool CanUserSwitchStatusManually
    {
        get => _canUserSwitchStatusManually;
        private set
        {
            if (_canUserSwitchStatusManually == value)
                return;
            _canUserSwitchStatusManually = value;
            OnPropertyChanged(nameof(CanUserSwitchStatusManually));
        }
    }

    public bool CanUserBlockManually
    {
        get => _canUserBlockManually;
        private set
        {
            if (_canUserBlockManually == value)
                return;
            _canUserBlockManually = value;
            OnPropertyChanged(nameof(CanUserBlockManually));
        }
    }

    public bool CanUserTelecontrol
    {
        get => _canUserTelecontrol;
        private set
        {
            if (_canUserTelecontrol == value)
                return;
            _canUserTelecontrol = value;
            OnPropertyChanged(nameof(CanUserTelecontrol));
        }
    }

    public bool CanUserOverrideScript
    {
        get => _canUserOverrideScript;
        private set
        {
            if (_canUserOverrideScript == value)
                return;
            _canUserOverrideScript = value;
            OnPropertyChanged(nameof(CanUserOverrideScript));
        }
    }

    public bool CanUserSwitchStatusFlag
    {
        get => _canUserSwitchStatusFlag;
        private set
        {
            if (_canUserSwitchStatusFlag == value)
                return;
            _canUserSwitchStatusFlag = value;
            OnPropertyChanged(nameof(CanUserSwitchStatusFlag));
        }
    }

    /// <summary>
    /// Recomputed on every update pass: true when the script allows telecontrol or when the user
    /// may override the script.
    /// </summary>
    public bool IsTelecontrolAllowedByScript
    {
        get => _isTelecontrolAllowedByScript;
        private set
        {
            if (_isTelecontrolAllowedByScript == value)
                return;
            _isTelecontrolAllowedByScript = value;
            OnPropertyChanged(nameof(IsTelecontrolAllowedByScript));
        }
    }

    /// <summary>
    /// These display flags are copied from user settings in SetOwner.
    /// </summary>
    public bool IsTmAddrVisible
    {
        get => _isTmAddrVisible;
        private set
        {
            if (_isTmAddrVisible == value)
                return;
            _isTmAddrVisible = value;
            OnPropertyChanged(nameof(IsTmAddrVisible));
        }
    }

    public bool IsTmChangeTimeVisible
    {
        get => _isTmChangeTimeVisible;
        private set
        {
            if (_isTmChangeTimeVisible == value)
                return;
            _isTmChangeTimeVisible = value;
            OnPropertyChanged(nameof(IsTmChangeTimeVisible));
        }
    }

    public bool IsTmValueFlagsCompactForm
    {
        get => _isTmValueFlagsCompactForm;
        private set
        {
            if (_isTmValueFlagsCompactForm == value)
                return;
            _isTmValueFlagsCompactForm = value;
            OnPropertyChanged(nameof(IsTmValueFlagsCompactForm));
        }
    }

    public bool IsSetTmTagBackdateVisible
    {
        get => _isSetTmTagBackdateVisible;
        private set
        {
            if (_isSetTmTagBackdateVisible == value)
                return;
            _isSetTmTagBackdateVisible = value;
            OnPropertyChanged(nameof(IsSetTmTagBackdateVisible));
        }
    }

    public bool LeaveTmStatusWindowOpenAfterTelecontrol
    {
        get => _leaveTmStatusWindowOpenAfterTelecontrol;
        private set
        {
            if (_leaveTmStatusWindowOpenAfterTelecontrol == value) 
                return;
            _leaveTmStatusWindowOpenAfterTelecontrol = value;
            OnPropertyChanged(nameof(LeaveTmStatusWindowOpenAfterTelecontrol));
        }
    }
    
    /// <summary>
    /// Computed with no backing field; the setters of the source properties raise the change
    /// notifications for these.
    /// </summary>
    public bool HasOperLock => OperLockTmStatus != null;
    public bool HasOperLockDocumentId => OperLockDocumentId != Guid.Empty;
    public bool HasEmergencyDelock => EmergencyDelockTmStatus != null;

    public bool HasPlacards
    {
        get => _hasPlacards;
        private set
        {
            if (_hasPlacards == value)
                return;
            _hasPlacards = value;
            OnPropertyChanged(nameof(HasPlacards));
        }
    }

    /// <summary>
    /// The collections do not raise this property themselves, so PrepareBindings notifies it after
    /// filling them. For example, a single ExtraTag binding with a non-null tag makes it true.
    /// </summary>
    public bool HasExtraBindings =>
        ExtraDocumentBindings.Count > 0 ||
        ExtraMapPlacemarkBindings.Count > 0 ||
        ExtraTmTags.Count > 0;

    /// <summary>
    /// A null value means no video. Resume, Suspend and polling deactivation then skip every view
    /// video call.
    /// </summary>
    public Uri VideoUri
    {
        get => _videoUri;
        private set
        {
            if (_videoUri == value)
                return;
            _videoUri = value;
            OnPropertyChanged(nameof(VideoUri));
        }
    }

    public string VideoName
    {
        get => _videoName;
        private set
        {
            if (string.Equals(_videoName, value, StringComparison.Ordinal))
                return;
            _videoName = value;
            OnPropertyChanged(nameof(VideoName));
        }
    }

    public bool IsVideoLoading
    {
        get => _isVideoLoading;
        private set
        {
            if (_isVideoLoading == value)
                return;
            _isVideoLoading = value;
            OnPropertyChanged(nameof(IsVideoLoading));
        }
    }

    public string VideoErrorMessage
    {
        get => _videoErrorMessage;
        private set
        {
            if (string.Equals(_videoErrorMessage, value, StringComparison.Ordinal))
                return;
            _videoErrorMessage = value;
            OnPropertyChanged(nameof(VideoErrorMessage));
        }
    }

    /// <summary>
    /// Reset to 0 when Resume opens a video, then set by NotifyOfVideoLoaded once the stream
    /// reports its size.
    /// </summary>
    public double VideoContainerWidth
    {
        get => _videoContainerWidth;
        private set
        {
            if (_videoContainerWidth == value)
                return;
            _videoContainerWidth = value;
            OnPropertyChanged(nameof(VideoContainerWidth));
        }
    }

    public double VideoContainerHeight
    {
        get => _videoContainerHeight;
        private set
        {
            if (_videoContainerHeight == value)
                return;
            _videoContainerHeight = value;
            OnPropertyChanged(nameof(VideoContainerHeight));
        }
    }

    [ImportingConstructor]
    public SchemeTmStatusDocumentViewModel(IInfrastructure infr, IShell shell, IOikDataApi api, SchemeTmService schemeTmService, IUserService userService)
    {
        _infr = infr;
        _shell = shell;
        _api = api;
        _schemeTmService = schemeTmService;
        _userService = userService;

        // The other collections use initializers; this one is created here. It exists before any
        // update pass can touch it.
        ScriptConditions = new BindableCollection<TmControlScriptCondition>();
    }

    /// <summary>
    /// Must come first in the chain because it reads _owner.DocGroupId. CanUserTelecontrol is
    /// computed here and read by PrepareBindings to admit Tts bindings, so this must also run
    /// before PrepareBindings.
    /// </summary>
    public ISchemeTmStatusDocument SetOwner(ISchemeSvgDocument owner)
    {
        _owner = owner;
        _schemeTmService.SetOwner(owner);
        
        CanUserTelecontrol = _userService.CanTelecontrol(_owner.DocGroupId);
        CanUserBlockManually = _userService.CanBlockManually();
        CanUserSwitchStatusManually = _userService.CanSwitchStatusManually(_owner.DocGroupId);
        CanUserOverrideScript = _userService.CanOverrideControlScript();
        // Uses the same group check as CanUserSwitchStatusManually, so the two flags always match.
        CanUserSwitchStatusFlag = _userService.CanSwitchStatusManually(_owner.DocGroupId);

        // Settings are read once. Later changes to them are not seen until SetOwner runs again.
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
    /// TmStatus must be set before Prepare, the update loop or any status command runs, since all
    /// of them dereference it.
    /// </summary>
    public ISchemeTmStatusDocument SetInput(TmStatus status)
    {
        TmStatus = status;
        return this;
    }

    public ISchemeTmStatusDocument SetTob(Tob tob)
    {
        Tob = tob;
        return this;
    }

    public ISchemeTmStatusDocument SetHasPlacards(bool hasPlacards)
    {
        HasPlacards = hasPlacards;
        return this;
    }

    protected override void OnViewLoaded(object view)
    {
        // The view must be a SchemeTmStatusDocumentView, because it is used below without a check.
        _view = view as SchemeTmStatusDocumentView;
        // _view is stored before the view is called, so later video calls from Resume can reach
        // it.
        _view.OnModelLoaded(this);
        base.OnViewLoaded(view);
    }
    
    /// <summary>
    /// Splits the signal's address into channel (Item1) and RTU (Item2). It then fetches the two
    /// display names in sequence, because the RTU lookup needs both numbers.
    /// </summary>
    public async Task Prepare()
    {
        var tmAddrTuple = TmStatus.TmAddr.GetTuple();
        var ch = tmAddrTuple.Item1;
        var rtu = tmAddrTuple.Item2;
        TmChannelName = await _api.GetChannelName(ch);
        TmRtuName = await _api.GetRtuName(ch, rtu);
    }
    
    /// <summary>
    /// Clears all six lists first, so a repeated call replaces the earlier contents instead of
    /// appending. Null or empty input resets the lock, document and video state and still notifies
    /// HasExtraBindings.
    /// </summary>
    public async Task PrepareBindings(List<TobBinding> bindings)
    {
        CalcScriptBindings.Clear();
        ProcessBindings.Clear();
        ExtraDocumentBindings.Clear();
        ExtraMapPlacemarkBindings.Clear();
        ExtraTmTags.Clear();
        SideTmTags.Clear();
        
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

        // Takes the first binding marked IsOperLock. Its tag is kept only if it is a TmStatus;
        // otherwise, or when no binding matches, the value becomes null.
        OperLockTmStatus = bindings.FirstOrDefault(b => b.IsOperLock)?.TmTag as TmStatus;

        var documentIdBinding = bindings.FirstOrDefault(b => b.BindingType == TobBindingType.DocumentId);
        // The document id counts only when Value parses as a Guid. For a value like "abc", the id
        // becomes Guid.Empty and the name is cleared, so OpenOperLockDocument does nothing.
        if (documentIdBinding != null && Guid.TryParse(documentIdBinding.Value, out var documentId))
        {
            OperLockDocumentId = documentId;
            OperLockDocumentName = documentIdBinding.Name;
        }
        else
        {
            OperLockDocumentId = Guid.Empty;
            OperLockDocumentName = string.Empty;
        }

        EmergencyDelockTmStatus = bindings.FirstOrDefault(b => b.IsEmergencyDelock)?.TmTag as TmStatus;

        var videoBinding = bindings.FirstOrDefault(b => b.BindingType == TobBindingType.VideoUri);
        // Video is set only for a non-empty Value. The Uri constructor throws UriFormatException
        // for a string that is not an absolute URI.
        if (!string.IsNullOrEmpty(videoBinding?.Value))
        {
            VideoName = videoBinding.Name;
            VideoUri = new Uri(videoBinding.Value);
        }
        else
        {
            VideoName = string.Empty;
            VideoUri = null;
        }

        // Each list gets the matching bindings in their original order. Example: [Script A, Tts B]
        // with CanUserTelecontrol false leaves CalcScriptBindings holding only A.
        ExtraDocumentBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.Document));
        ProcessBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.Process));
        CalcScriptBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.Script || (b.BindingType == TobBindingType.Tts && CanUserTelecontrol)));
        ExtraMapPlacemarkBindings.AddRange(bindings.Where(b => b.BindingType == TobBindingType.MapPlacemark));
        // ExtraTag and SideTag bindings without a TmTag are dropped; only the tags themselves are
        // stored.
        ExtraTmTags.AddRange(bindings.Where(b => b.BindingType == TobBindingType.ExtraTag && b.TmTag != null).Select(b => b.TmTag));
        SideTmTags.AddRange(bindings.Where(b => b.BindingType == TobBindingType.SideTag && b.TmTag != null).Select(b => b.TmTag));
        NotifyOfPropertyChange(() => HasExtraBindings);
    }

    /// <summary>
    /// The CIM overload sets only the lock and emergency-delock signals for non-empty input. It
    /// does not clear or fill the binding lists, and leaves the document id and video as they are.
    /// </summary>
    public async Task PrepareBindings(List<CimBinding> bindings)
    {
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
    
    protected override void OnPollingActivated(bool isFirst)
    {
        // Both the first and later activations go through Resume.
        Resume();
    }

    public override void Resume()
    {
        // A fresh service is created each time, because the previous one may already have been
        // stopped.
        _updateService = new UpdateService(this);
        _updateService.StartAsync();

        if (VideoUri == null)
            return;
        // Puts the video display into a loading state with a zero-size container.
        // NotifyOfVideoLoaded or NotifyOfVideoError later clears IsVideoLoading.
        IsVideoLoading = true;
        VideoErrorMessage = string.Empty;
        VideoContainerWidth = 0;
        VideoContainerHeight = 0;
        _view.OpenVideo(VideoUri);
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        _updateService.StopAsync();

        if (VideoUri == null) 
            return;
        
        // On the last deactivation the view also disposes its player. Otherwise the video is only
        // closed, so a later Resume can reopen it.
        if (isLast)
        {
            _view.CloseVideoAndDispose();
        }
        else
        {
            _view.CloseVideo();
        }
    }

    public override void Suspend()
    {
        // Same as a non-last deactivation: stops updates and closes the video without disposing
        // the player.
        _updateService.StopAsync();

        if (VideoUri == null)
            return;
        _view.CloseVideo();
    }

    private class UpdateService : BackgroundService
    {
        private readonly SchemeTmStatusDocumentViewModel _owner;

        public UpdateService(SchemeTmStatusDocumentViewModel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Update is awaited before the delay, so passes run one at a time. Cancelling the token
        /// also interrupts Task.Delay, which throws and ends the loop.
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

    //===================== top menu & buttons ==========================

    public async void SwitchStatusManually()
    {
        await _schemeTmService.SwitchStatusManually(TmStatus, Tob);
    }

    public async void SetStatusBackdateManually()
    {
        await _schemeTmService.SetStatusBackdateManually(TmStatus);
    }

    public async void ToggleStatusFlagManuallyBlocked()
    {
        // Only manual blocking is permission-checked here; the extra flag toggles below go
        // straight to the API.
        if (!CanUserBlockManually)
        {
            _owner.ShowToastError("Недостаточно прав для блокировки сигнала");
            return;
        }
        await ToggleStatusFlag(TmFlags.ManuallyBlocked);
    }

    public async void ToggleStatusFlag1()
    {
        await ToggleStatusFlag(TmFlags.ExtraFlag1);
    }

    public async void ToggleStatusFlag2()
    {
        await ToggleStatusFlag(TmFlags.ExtraFlag2);
    }
    
    public async void ToggleStatusFlag3()
    {
        await ToggleStatusFlag(TmFlags.ExtraFlag3);
    }
    
    public async void ToggleStatusFlag4()
    {
        await ToggleStatusFlag(TmFlags.ExtraFlag4);
    }

    /// <summary>
    /// Decides from the flags on the locally held TmStatus: a set flag is cleared on the server,
    /// and a missing one is set. The local object is not changed here.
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

    public async void ClearNormalStatus()
    {
        await _api.ClearStatusNormal(TmStatus);
        // After changing the normal status on the server, re-reads it and stores it on the local
        // signal as a short so the view shows the server's value.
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

    public async void Telecontrol()
    {
        // When LeaveTmStatusWindowOpenAfterTelecontrol is on, passes a callback that asks the
        // owner to reopen this dialog; otherwise it passes null.
        await _schemeTmService.Telecontrol(TmStatus, Tob, LeaveTmStatusWindowOpenAfterTelecontrol ? () =>
        {
            _owner.ReOpenModalWindow(this);
        } : null);
    }

    public async void OpenOperLockDocument()
    {
        if (OperLockDocumentId == Guid.Empty)
            return;
        
        // Opens the lock document through the owner's modal service, using the id parsed in
        // PrepareBindings.
        await _shell.OpenDocumentInOverview(_owner.PrepareModalService(), OperLockDocumentId, DocumentType.RegularDocument);
    }

    //===================== telecontrol by script =======================

    private async Task Update()
    {
        await UpdateTelecontrolScriptConditions();
    }
    
    private async Task UpdateTelecontrolScriptConditions()
    {
        (bool isAllowed, var conditions) = await _api.CheckTelecontrolScript(TmStatus);
        ScriptConditions.Clear();
        ScriptConditions.AddRange(conditions ?? []);
        // The override permission makes telecontrol allowed even when the script refuses it.
        IsTelecontrolAllowedByScript = isAllowed || CanUserOverrideScript;
    }

    public void NotifyOfVideoError(Exception ex)
    {
        // Ends the loading state and shows the exception message both in the dialog and as a toast
        // on the owner.
        IsVideoLoading = false;
        VideoErrorMessage = ex.Message;
        _owner.ShowToastError(ex.Message);
        Logger.Error(ex, "Media Error");
    }

    public void NotifyOfVideoLoaded(int videoWidth, int videoHeight)
    {
        // Width is capped at 500 and height follows the source ratio. Example: 1280x720 gives a
        // ratio of 1.777…, width 500 and height 281.25, while 320x240 stays 320x240.
        var aspectRatio = (double)videoWidth / videoHeight;
        VideoContainerWidth = Math.Min(videoWidth, 500);
        VideoContainerHeight = VideoContainerWidth / aspectRatio;
        IsVideoLoading = false;
        Logger.Debug($"Video loaded, display as {VideoContainerWidth}:{VideoContainerHeight}");
    }

    //===================== bindings ==========================

    public void InvokeCalcScriptFunction(TobBinding binding)
    {
        // The binding's Value is passed to the owner as the script function to invoke.
        _owner.InvokeScriptFunction(binding.Value);
    }

    public void StartProcess(TobBinding binding)
    {
        _owner.StartProcess(binding.Value);
    }

    //===================== context menu ==========================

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
        if (SideTmTags.Count == 0)
            return;
        
        // Tags of any type other than status, analog or accum are left out of the three lists. The
        // dialog closes after the side screen is toggled.
        _owner.ToggleSideScreenTm(SideTmTags.OfType<TmStatus>().ToList(), SideTmTags.OfType<TmAnalog>().ToList(), SideTmTags.OfType<TmAccum>().ToList(), TmStatus.Name);
        TryClose(true);
    }

    public async void OpenDocumentInLocation(DocumentOpenLocation location, TobBinding binding)
    {
        // Value must parse as a Guid; otherwise a toast is shown and nothing opens.
        if (!Guid.TryParse(binding.Value, out var id))
        {
            _owner.ShowToastError("Некорректный идентификатор документа");
            return;
        }

        var opened = await TryOpenDocumentInLocation(location, id, DocumentType.RegularDocument, _owner.TryGetWorkspaceHolder(), _owner.PrepareModalService());
        if (!opened)
        {
            _owner.ShowToastError("Ошибка: документ не найден в базе");
            return;
        }
        // Only a new linked tab closes the dialog; other locations leave it open.
        if (location == DocumentOpenLocation.NewLinkedTab)
        {
            TryClose(true);
        }
    }

    public void OpenMapPlacemark(TobBinding binding)
    {
        _owner.OpenMapPlacemark(binding.Value);
    }

    /// <summary>
    /// These context-menu commands act on the tag passed in from a list, not on the dialog's own
    /// TmStatus.
    /// </summary>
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

    public async void SwitchStatusManually(TmStatus tmStatus)
    {
        // No Tob is passed for a tag from a list, unlike the main SwitchStatusManually, which
        // passes this dialog's Tob.
        await _schemeTmService.SwitchStatusManually(tmStatus, null);
    }

    public async void OpenAlarms(TmAnalog tmAnalog)
    {
        await _schemeTmService.OpenAlarms(tmAnalog);
    }

    public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
    {
        await _schemeTmService.UpdateAnalogTechParameters(tmAnalog);
    }

    public async void OpenAnalog(TmAnalog tmAnalog)
    {
        await _schemeTmService.OpenAnalog(tmAnalog);
    }

    public async void SetAnalogManually(TmAnalog tmAnalog)
    {
        await _schemeTmService.SetAnalogManually(tmAnalog);
    }
}
