/*
 * Holds the bindable state of a scheme document and drives its lifecycle. The constructor hands
 * this document to four scheme services through SetOwner and reads app and user settings. Polling
 * activation starts the update services, message-queue subscriptions and event handlers, and
 * polling deactivation stops them, taking the edit-mode branch whenever IsEditMode is set.
 * CanChangeDocIdAsync shows a busy state while a new scheme loads and turns any failure into an
 * error message. Binding-mode buttons are rebuilt per scene and keep the scene's BindingsMode in
 * step with the single checked button.
 */
#nullable enable
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Serilog;
using SerilogTimings;
using SerilogTimings.Extensions;
using SkiaSharp;
using Telerik.Windows.Input;
using Telerik.Windows.Input.Touch;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument, ISchemeSvgCimDocument
    {
        /// <summary>
        /// The tab strip is shown only when the scheme has at least two pages; with zero or one
        /// page it stays hidden.
        /// </summary>
        public bool IsPagesTabVisible => Pages.Count > 1;
        /// <summary>
        /// The setter is private; this flag decides which polling handlers run, whether
        /// binding-mode buttons are built and whether LoadBindings pulls in parent bindings.
        /// </summary>
        public bool IsEditMode
        {
            get => _isEditMode;
            private set
            {
                if (_isEditMode == value)
                {
                    return;
                }

                _isEditMode = value;
                NotifyOfPropertyChange(() => IsEditMode);
            }
        }

        /// <summary>
        /// A change pushes the new element into the scene's highlight and redraws before notifying;
        /// assigning an equal element returns early, so re-selecting the same element does nothing.
        /// </summary>
        private Element? LastSelectedElement
        {
            get => _lastSelectedElement;
            set
            {
                if (Equals(_lastSelectedElement, value))
                {
                    return;
                }

                _lastSelectedElement = value;
                OnLastSelectedElementChanged();
                NotifyOfPropertyChange(() => LastSelectedElement);
            }
        }

        /// <summary>
        /// Horizontal view offset. An exact float comparison guards the setter, so any change at
        /// all redraws the canvas and repositions widgets through OnXChanged. It also raises the
        /// string-named "ResizeAndX" notification alongside X.
        /// </summary>
        public float X
        {
            get => _x;
            set
            {
                if (_x == value)
                {
                    return;
                }

                _x = value;
                NotifyOfPropertyChange("ResizeAndX");
                OnXChanged();
                NotifyOfPropertyChange(() => X);
            }
        }

        /// <summary>
        /// Same pattern as X, including the shared "ResizeAndX" notification, with OnYChanged doing
        /// the redraw.
        /// </summary>
        public float Y
        {
            get => _y;
            set
            {
                if (_y == value)
                {
                    return;
                }

                _y = value;
                NotifyOfPropertyChange("ResizeAndX");
                OnYChanged();
                NotifyOfPropertyChange(() => Y);
            }
        }

        /// <summary>
        /// View zoom. On change it raises "ResizeAndScale", then OnScaleChanged tells the scene the
        /// new scale before the canvas is redrawn.
        /// </summary>
        public float Scale
        {
            get => _scale;
            set
            {
                if (_scale == value)
                {
                    return;
                }

                _scale = value;
                NotifyOfPropertyChange("ResizeAndScale");
                OnScaleChanged();
                NotifyOfPropertyChange(() => Scale);
            }
        }

        public List<SchemeToolTipItem> ElementToolTipItems { get; } = new List<SchemeToolTipItem>();
        /// <summary>
        /// Private; the constructor fills it from the user's scheme telemetry update frequency.
        /// </summary>
        private int MainUpdateInterval
        {
            get => _mainUpdateInterval;
            set
            {
                if (_mainUpdateInterval == value)
                {
                    return;
                }

                _mainUpdateInterval = value;
                NotifyOfPropertyChange(() => MainUpdateInterval);
            }
        }
        /// <summary>
        /// Starts at 1000 through its backing field and only notifies on a real change.
        /// </summary>
        private int ScriptTickInterval
        {
            get => _scriptTickInterval;
            set
            {
                if (_scriptTickInterval == value)
                {
                    return;
                }

                _scriptTickInterval = value;
                NotifyOfPropertyChange(() => ScriptTickInterval);
            }
        }
        public List<TmAddr> QuickBindingTmAddrList { get; } = new List<TmAddr>();
        /// <summary>
        /// Both flags read from the current scene and are false while no scene is loaded.
        /// </summary>
        public bool UsesParentBindings => _scene?.UsesParentBindings ?? false;
        public bool HasTelemetry => _scene?.HasTelemetry ?? false;
        /// <summary>
        /// HandleOnPollingActivated and HandleOnPollingDeactivated read
        /// SchemeSettings.SchemeUnackedStyle without a null check, so a value must be present
        /// before polling starts; the constructor assigns it from app settings.
        /// </summary>
        public SchemeSettings? SchemeSettings
        {
            get => _schemeSettings;
            set
            {
                if (Equals(_schemeSettings, value))
                {
                    return;
                }

                _schemeSettings = value;
                NotifyOfPropertyChange(() => SchemeSettings);
            }
        }
        public SchemeExtraInfo? SchemeExtraInfo
        {
            get => _schemeExtraInfo;
            set
            {
                if (Equals(_schemeExtraInfo, value))
                {
                    return;
                }

                _schemeExtraInfo = value;
                NotifyOfPropertyChange(() => SchemeExtraInfo);
            }
        }
        public bool IsZoomMenuVisible
        {
            get => _isZoomMenuVisible;
            private set
            {
                if (_isZoomMenuVisible == value)
                {
                    return;
                }

                _isZoomMenuVisible = value;
                NotifyOfPropertyChange(() => IsZoomMenuVisible);
            }
        }
        /// <summary>
        /// IsBusy, BusyContent and LoadErrorMessage are set together by CanChangeDocIdAsync while a
        /// scheme loads.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        public string? BusyContent
        {
            get => _busyContent;
            private set
            {
                if (_busyContent == value)
                {
                    return;
                }

                _busyContent = value;
                NotifyOfPropertyChange(() => BusyContent);
            }
        }
        public string? LoadErrorMessage
        {
            get => _loadErrorMessage;
            private set
            {
                if (_loadErrorMessage == value)
                {
                    return;
                }

                _loadErrorMessage = value;
                NotifyOfPropertyChange(() => LoadErrorMessage);
            }
        }
        public bool IsContainerVisible
        {
            get => _isContainerVisible;
            private set
            {
                if (_isContainerVisible == value)
                {
                    return;
                }

                _isContainerVisible = value;
                NotifyOfPropertyChange(() => IsContainerVisible);
            }
        }
        public bool IsTelemetryInfoLoading
        {
            get => _isTelemetryInfoLoading;
            private set
            {
                if (_isTelemetryInfoLoading == value)
                {
                    return;
                }

                _isTelemetryInfoLoading = value;
                NotifyOfPropertyChange(() => IsTelemetryInfoLoading);
            }
        }
        /// <summary>
        /// Mouse interaction is off in overview or retro mode; either one is enough.
        /// </summary>
        public bool AreMouseActionsDisabled => IsOverview || IsRetroMode;
        /// <summary>
        /// Acknowledgement needs both the user's permission and a scene that has telemetry, so it
        /// is false with no scene.
        /// </summary>
        public bool IsAckEnabled => _userService.CanAck() && HasTelemetry;
        public bool CanUserEditScheme
        {
            get => _canUserEditScheme;
            private set
            {
                if (_canUserEditScheme == value)
                {
                    return;
                }

                _canUserEditScheme = value;
                NotifyOfPropertyChange(() => CanUserEditScheme);
            }
        }
        public bool IsUnackedBlinkPhaseOn
        {
            get => _isUnackedBlinkPhaseOn;
            set
            {
                if (_isUnackedBlinkPhaseOn == value)
                {
                    return;
                }

                _isUnackedBlinkPhaseOn = value;
                NotifyOfPropertyChange(() => IsUnackedBlinkPhaseOn);
            }
        }
        public IObservableCollection<SchemeBindingMode> BindingModes { get; }
        /// <summary>
        /// SelectedBindingsMode is derived from this value, so its notification is raised as well.
        /// </summary>
        public SchemeBindingMode? SelectedBindingMode
        {
            get => _selectedBindingMode;
            private set
            {
                if (Equals(_selectedBindingMode, value))
                {
                    return;
                }

                _selectedBindingMode = value;
                NotifyOfPropertyChange(() => SelectedBindingsMode);
                NotifyOfPropertyChange(() => SelectedBindingMode);
            }
        }
        /// <summary>
        /// Falls back to SchemeBindingsMode.None when no binding-mode button is selected.
        /// </summary>
        public SchemeBindingsMode SelectedBindingsMode => SelectedBindingMode?.Id ?? SchemeBindingsMode.None;
        public IObservableCollection<ItemBase> ContextMenu { get; } = new BindableCollection<ItemBase>();
        public IObservableCollection<ItemBase> ExtraContextMenu { get; } = new BindableCollection<ItemBase>();
        public IObservableCollection<SchemePage> Pages { get; } = new BindableCollection<SchemePage>();
        private float _viewMouseX = -1f;
        private float _viewMouseY = -1f;
        private float _viewDragX = -1f;
        private float _viewDragY = -1f;
        /// <summary>
        /// The blink phase starts in the on state.
        /// </summary>
        private bool _isUnackedBlinkPhaseOn = true;
        /// <summary>
        /// The three named-set names start empty rather than null.
        /// </summary>
        private string _tmStatusesNamedSet = string.Empty;
        private string _tmAnalogsNamedSet = string.Empty;
        private string _tmAccumsNamedSet = string.Empty;
        private float _navigatorViewDragX = -1f;
        private float _navigatorViewDragY = -1f;
        private int _scriptTickInterval = 1000;

        public IObservableCollection<SchemeRetroTimeStepOption> RetroTimeSteps { get; } =
            new BindableCollection<SchemeRetroTimeStepOption>(SchemeRetroTimeStepOption.CreateCollection());

        private bool _isScriptLogEnabled = true;

        public IObservableCollection<CalcScriptLogItem> ScriptLog { get; } =
            new BindableCollection<CalcScriptLogItem>();

        public IObservableCollection<SearchResult> SearchResults { get; } =
            new BindableCollection<SearchResult>();

        /// <summary>
        /// Each of the four scheme services gets SetOwner(this) before anything else runs. Screens,
        /// context-menu commands and hot keys are registered next. BindingModes starts empty and is
        /// filled later by PrepareBindingsModesButtons. Settings come last: SchemeSettings from app
        /// settings, update intervals and script-log, PNG-command and deferred-update options from
        /// user settings.
        /// </summary>
        [ImportingConstructor]
        public SchemeDocumentViewModel(IOikDataApi api, IInfrastructure infr, IShell shell,
            IEventAggregator eventAggregator, IAppTimers appTimers, SchemeTmService schemeTmService,
            ITmAnalogService tmAnalogService, SchemePlacardsService schemePlacardsService,
            SchemeBindingsService schemeBindingsService, IUserService userService, IMqService mqService,
            IServerService serverService)
        {
            _api = api;
            _infr = infr;
            _shell = shell;
            _eventAggregator = eventAggregator;
            _appTimers = appTimers;
            _userService = userService;
            _mqService = mqService;
            _serverService = serverService;

            _schemeTmService = schemeTmService;
            _schemeTmService.SetOwner(this);

            _tmAnalogService = tmAnalogService;
            _tmAnalogService.SetOwner(this);

            _schemePlacardsService = schemePlacardsService;
            _schemePlacardsService.SetOwner(this);

            _schemeBindingsService = schemeBindingsService;
            _schemeBindingsService.SetOwner(this);

            DisplayName = "Схема";
            RegisterSideScreen();
            RegisterWidgetsScreen();
            RegisterContextMenuCommands();
            RegisterHotKeysCommands();
            BindingModes = new BindableCollection<SchemeBindingMode>();

            _elementToolTipTimer = new Timer(ElementToolTipTick);

            SchemeSettings = _infr.DataContext.GetAppSettings().MapToSchemeSettings();

            var userSettingsDto = _infr.DataContext.GetUserSettings();
            MainUpdateInterval = userSettingsDto.SchemeTelemetryUpdateFrequency.GetInterval();
            // The extra-update cadence is taken in minutes from the telemetry-info frequency,
            // unlike MainUpdateInterval, which comes from GetInterval.
            _extraUpdateTelemetryInfoTicksRequired = userSettingsDto.SchemeTelemetryInfoUpdateFrequency
                .GetIntervalInMinutes();
            _isScriptLogAllowed = userSettingsDto.IsCalcScriptLogAllowed;
            _openPngCustomCommandText = userSettingsDto.SchemeOpenPngCustomCommandText;
            _openPngCustomCommandTitle = userSettingsDto.SchemeOpenPngCustomCommandTitle;
            _deferTelemetryInfoUpdate = userSettingsDto.IsSchemeDeferredTelemetryInfoUpdate;
            UpdateNavigatorSettings(userSettingsDto);
        }

        /// <summary>
        /// Without a scene the default overview size is used. Otherwise each side is the smaller of
        /// the scene size and the default, so a scene narrower than the default width gets a window
        /// exactly as wide as the scene.
        /// </summary>
        public override void ApplyNormalDialogSize()
        {
            if (_scene == null)
            {
                SetDefaultOverviewSize();
                return;
            }

            Width = Math.Min(_scene.SizeX, CoreVars.OverviewDefaultWidth);
            Height = Math.Min(_scene.SizeY, CoreVars.OverviewDefaultHeight);
        }

        /// <summary>
        /// Runs on the UI thread and relies on _view being loaded already. It invalidates the
        /// control so layout is recomputed, fits the scheme to the window, and only then marks the
        /// dialog ready.
        /// </summary>
        public override void AfterApplyNormalDialogSize()
        {
            Execute.OnUIThread(() =>
            {
                _view!.InvalidateUserControl();
                FitToWindow();
                _isDialogWindowReady = true;
            });
        }

        /// <summary>
        /// Locking the content has no extra effect for this document.
        /// </summary>
        protected override void OnContentLocked()
        {
        }

        /// <summary>
        /// Overview documents skip activating the widgets and side screens. OnDeactivate still
        /// deactivates both in every case.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            if (IsOverview)
            {
                return;
            }

            WidgetsScreen.Activate();
            SideScreen.Activate();
        }

        /// <summary>
        /// Child screens are deactivated before the base, the reverse of OnActivate's order.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            SideScreen.Deactivate(close);
            WidgetsScreen.Deactivate(close);
            base.OnDeactivate(close);
        }

        /// <summary>
        /// The view is cast with 'as', so a view that does not implement ISchemeDocumentView leaves
        /// _view null, and touch handlers and pixel scaling are then skipped.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as ISchemeDocumentView;
            _view?.RegisterTouchEventHandlers(CanvasPinchStarted, CanvasPinchFinished, CanvasTapAndHold);
            _view?.SetIgnorePixelScaling(_infr.IsCanvasIgnorePixelScaling);
        }

        /// <summary>
        /// Edit mode has its own activation handling; the normal path is used only when not
        /// editing.
        /// </summary>
        protected override void OnPollingActivated(bool isFirst)
        {
            if (IsEditMode)
            {
                HandleOnPollingActivatedInEditMode(isFirst);
                return;
            }

            HandleOnPollingActivated(isFirst);
        }

        /// <summary>
        /// Every activation restarts the update services, hooks blinking only for a blinking
        /// unacked style, reapplies the topology trace highlight and redraws. On the first
        /// activation, focus targets stored before the view was polled are applied and then cleared
        /// so later activations don't refocus. The reconnect handler that recreates telemetry sets
        /// is added here and removed only on the last deactivation. Tag lists go to the tools, and
        /// the active page tab is scrolled into view on the UI thread.
        /// </summary>
        private void HandleOnPollingActivated(bool isFirst)
        {
            StartUpdateServices();

            if (SchemeSettings.SchemeUnackedStyle.IsBlinking())
            {
                _appTimers.BlinkEvent.AddHandler(UnackedBlink);
            }

            HighlightTopologyTrace();
            InvalidateCanvas();

            if (isFirst)
            {
                TryFocusOnTmAddr(_tmAddrToHighlight);
                TryFocusOnElement(_elementToHighlight);
                TryFocusOnElement(_elementNameToHighlight);
                _tmAddrToHighlight = null;
                _elementToHighlight = 0;
                _elementNameToHighlight = string.Empty;

                _serverService.IsConnectedChanged.AddHandler(CreateTelemetrySetsOnServerReconnect);

                if (_scene != null && _scene.TmTagLists.Count > 0)
                {
                    _tools?.SetTmTagLists(_scene.TmTagLists);
                }

                if (IsPagesTabVisible)
                {
                    Execute.OnUIThread(() =>
                    {
                        _tools?.TryScrollToCurrentPageTab(Pages.FirstOrDefault(p => p.IsActive));
                    });
                }
            }
        }

        /// <summary>
        /// In retro mode nothing is started or subscribed. Otherwise fresh service instances are
        /// created on each activation and their StartAsync tasks are discarded, so start-up runs in
        /// the background. The script-tick service exists only when the scene enables it.
        /// </summary>
        private void StartUpdateServices()
        {
            if (IsRetroMode)
            {
                return;
            }

            _mainUpdateService = new MainUpdateService(this);
            _ = _mainUpdateService.StartAsync();

            _extraUpdateService = new ExtraUpdateService(this);
            _ = _extraUpdateService.StartAsync();

            if (_scene?.IsScriptTickEnabled ?? false)
            {
                _scriptTickService = new ScriptTickService(this);
                _ = _scriptTickService.StartAsync();
            }

            _mqService.SubscribeToTopologyChange(HandleAllTopologyChanged, HandleSomeTopologyChanged);
            _mqService.SubscribeToPlacardsChange(HandlePlacardsChanged);

            _serverService.IsConnectedChanged.AddHandler(UpdateDataOnServerReconnect);
            _infr.ModelTopologyTracesChanged.AddHandler(HighlightTopologyTrace);
            _eventAggregator.SubscribeOnUIThread(this);
        }

        /// <summary>
        /// As with activation, edit mode takes a separate deactivation path.
        /// </summary>
        protected override void OnPollingDeactivated(bool isLast)
        {
            if (IsEditMode)
            {
                HandleOnPollingDeactivatedInEditMode(isLast);
                return;
            }

            HandleOnPollingDeactivated(isLast);
        }

        /// <summary>
        /// Mirrors HandleOnPollingActivated: services stop and the blink handler is removed under
        /// the same style check it was added with. Telemetry sets are deleted only on the last
        /// deactivation. The canvas tooltip is closed every time.
        /// </summary>
        private void HandleOnPollingDeactivated(bool isLast)
        {
            StopUpdateServices();

            if (SchemeSettings.SchemeUnackedStyle.IsBlinking())
            {
                _appTimers.BlinkEvent.RemoveHandler(UnackedBlink);
            }

            if (isLast)
            {
                DeleteTelemetrySets();
                _serverService.IsConnectedChanged.RemoveHandler(CreateTelemetrySetsOnServerReconnect);
            }

            CloseCanvasToolTip();
        }

        /// <summary>
        /// StopAsync calls are not awaited. The null-conditional operators cover service fields
        /// that were never assigned, such as when every activation so far ran in retro mode.
        /// </summary>
        private void StopUpdateServices()
        {
            _mainUpdateService?.StopAsync();
            _extraUpdateService?.StopAsync();

            if (_scene?.IsScriptTickEnabled ?? false)
            {
                _scriptTickService?.StopAsync();
            }

            _mqService.UnsubscribeFromTopologyChange(HandleAllTopologyChanged, HandleSomeTopologyChanged);
            _mqService.UnsubscribeFromPlacardsChange(HandlePlacardsChanged);

            _serverService.IsConnectedChanged.RemoveHandler(UpdateDataOnServerReconnect);
            _infr.ModelTopologyTracesChanged.RemoveHandler(HighlightTopologyTrace);
            _eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Recreates telemetry sets for the current scene only when the connection comes back
        /// (true); a disconnect is ignored.
        /// </summary>
        private async void CreateTelemetrySetsOnServerReconnect(bool isServerConnected)
        {
            if (isServerConnected)
            {
                await CreateTelemetrySets(_scene);
            }
        }

        /// <summary>
        /// On reconnect the main update finishes before the extra update starts.
        /// </summary>
        private async void UpdateDataOnServerReconnect(bool isServerConnected)
        {
            if (isServerConnected)
            {
                await MainUpdate();
                await ExtraUpdate();
            }
        }

        /// <summary>
        /// Does nothing without a view or while the document is inactive; otherwise the redraw is
        /// marshalled to the UI thread.
        /// </summary>
        private void InvalidateCanvas()
        {
            if (_view == null || !IsActive)
            {
                return;
            }

            Execute.OnUIThread(() => { _view.InvalidateCanvas(); });
        }

        public void OnXChanged()
        {
            InvalidateCanvas();
            UpdateWidgetsAppearance();
        }

        public void OnYChanged()
        {
            InvalidateCanvas();
            UpdateWidgetsAppearance();
        }

        /// <summary>
        /// The scene learns the new scale before the redraw, so the drawing uses the updated value.
        /// </summary>
        public void OnScaleChanged()
        {
            _scene?.NotifyOfSchemeScaleChanged(Scale);
            InvalidateCanvas();
            UpdateWidgetsAppearance();
        }

        public void OnLastSelectedElementChanged()
        {
            _scene?.SetElementToHighlight(LastSelectedElement);
            InvalidateCanvas();
        }

        /// <summary>
        /// Before loading, the container is hidden, a busy text is shown and any earlier error is
        /// cleared. Success returns true. Any exception clears the busy flag, stores "Ошибка:" plus
        /// a newline plus the exception message, and returns false, which refuses the id change.
        /// For example, a message of "timeout" is shown as two lines.
        /// </summary>
        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
        {
            IsContainerVisible = false;
            IsBusy = true;
            BusyContent = "Загружается схема...";
            LoadErrorMessage = null;

            try
            {
                await HandleCanChangeDocIdAsync(newId, documentContext);

                return true;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                LoadErrorMessage = "Ошибка:" + Environment.NewLine + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A null or empty string clears the extra info. So does any exception from JSON parsing or
        /// ToEntity, which is swallowed, so malformed text never stops the load.
        /// </summary>
        private void PrepareSchemeExtraInfo(string extraInfo)
        {
            if (String.IsNullOrEmpty(extraInfo))
            {
                SchemeExtraInfo = null;
                return;
            }

            try
            {
                SchemeExtraInfo = JsonConvert.DeserializeObject<JsonSchemeExtraInfo>(extraInfo).ToEntity();
            }
            catch
            {
                SchemeExtraInfo = null;
            }
        }

        /// <summary>
        /// Only the edit-mode flag and the current page id are captured for restoring the document.
        /// </summary>
        protected override object CreateSerializationDocumentContext()
        {
            return new SchemeContext
            {
                IsEditMode = IsEditMode,
                PageId = PageId,
            };
        }

        /// <summary>
        /// Clicking toggles the mode. Any other previously selected mode is unchecked, so at most
        /// one stays checked. Example: with Measurement selected, clicking TechParam checks it,
        /// unchecks Measurement and selects TechParam; clicking TechParam again unchecks it and
        /// sets the scene to None.
        /// </summary>
        public void OnClickBindingMode(SchemeBindingMode? mode)
        {
            if (mode == null)
            {
                return;
            }

            mode.IsChecked = !mode.IsChecked;

            if (SelectedBindingMode != null && !SelectedBindingMode.Equals(mode))
            {
                SelectedBindingMode.IsChecked = false;
            }

            // The clicked mode becomes selected when it was just checked; unchecking it clears
            // the selection.
            SetBindingMode(mode.IsChecked ? mode : null);
        }

        /// <summary>
        /// Clicking the page that is already open is ignored.
        /// </summary>
        public void OnClickPage(SchemePage page)
        {
            if (PageId == page.Id)
            {
                return;
            }

            OpenSchemePage(page.Id);
        }

        /// <summary>
        /// Requires a loaded scene. The scene receives the mode's Id, or None for null, and the
        /// canvas is redrawn.
        /// </summary>
        private void SetBindingMode(SchemeBindingMode? mode)
        {
            SelectedBindingMode = mode;
            _scene!.BindingsMode = mode?.Id ?? SchemeBindingsMode.None;
            InvalidateCanvas();
        }

        /// <summary>
        /// Clears the buttons and the selection first. In edit or overview mode no buttons are
        /// built and the scene's mode is left untouched. For a scene level above zero, Measurement
        /// (pre-checked), DamageLocation and TechParam are added, then RelayProtection and Regime
        /// for DSP, then PortableGround, and the first button is selected. That gives six buttons
        /// for DSP and four for other positive levels; otherwise the scene mode becomes None.
        /// </summary>
        private void PrepareBindingsModesButtons()
        {
            BindingModes.Clear();
            SelectedBindingMode = null;

            if (IsEditMode || IsOverview)
            {
                return;
            }

            if (_scene!.Level > 0)
            {
                BindingModes.AddRange(new[]
                {
                    new SchemeBindingMode(SchemeBindingsMode.Measurement) { IsChecked = true },
                    new SchemeBindingMode(SchemeBindingsMode.DamageLocation),
                    new SchemeBindingMode(SchemeBindingsMode.TechParam),
                });
                if (_scene.Level == SchemeLevel.DSP)
                {
                    BindingModes.AddRange(new[]
                    {
                        new SchemeBindingMode(SchemeBindingsMode.RelayProtection),
                        new SchemeBindingMode(SchemeBindingsMode.Regime)
                    });
                }
                BindingModes.Add(new SchemeBindingMode(SchemeBindingsMode.PortableGround));
                SetBindingMode(BindingModes[0]);
            }
            else
            {
                SetBindingMode(null);
            }
        }

        /// <summary>
        /// Outside edit mode, a scene that uses parent bindings loads bindings including its
        /// parents'; in edit mode, or when parent bindings are not used, only this scheme's own
        /// bindings are loaded.
        /// </summary>
        private async Task LoadBindings(Scene scene)
        {
            var dtos = new List<SchemeBindingDto>();
            if (scene is { UsesParentBindings: true } && !IsEditMode)
            {
                dtos.AddRange(await _infr.DbService.GetSchemeBindingsIncludingParents(SchemeId));
            }
            else
            {
                dtos.AddRange(await _infr.DbService.GetSchemeBindings(SchemeId));
            }

            // Tag-list ids are gathered in one query. An unparseable value maps to Guid.Empty, and
            // Distinct removes duplicates.
            var tmTagLists = await _infr.DbService.GetTmTagListsTagsByIds(dtos
                .Where(dto => dto.BindingType == TobBindingType.TmTagList)
                .Select(dto => Guid.TryParse(dto.Value, out var key) ? key : Guid.Empty).Distinct().ToList());

            // Tag-list bindings are added with their statuses, analogs and accums only when their
            // value parses as a Guid; unparseable ones are skipped. Every other binding type is
            // added directly.
            foreach (var bindingDto in dtos)
            {
                if (bindingDto.BindingType == TobBindingType.TmTagList)
                {
                    if (Guid.TryParse(bindingDto.Value, out var key))
                    {
                        var (statuses, analogs, accums) = tmTagLists[key];
                        scene.AddTmTagListBinding(bindingDto.MapToEntity(), key, bindingDto.Name,
                            statuses, analogs, accums);
                    }
                }
                else
                {
                    scene.AddBinding(bindingDto.MapToEntity());
                }
            }
        }
    }
}
