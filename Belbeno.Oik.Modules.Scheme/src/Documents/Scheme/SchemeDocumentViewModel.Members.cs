/*
 * Holds the scheme document's services, view state and commands, and drives its polling. Three
 * background loops run: MainUpdate at MainUpdateInterval, ExtraUpdate every minute, and the script
 * tick at ScriptTickInterval. Each loop logs its own failures and goes on to the next round.
 * Telemetry is read through named sets that are created on the server for the scene's indexed
 * statuses, analogs and accums; CreateTelemetrySets must run before the update methods read those
 * sets, and DeleteTelemetrySets removes them. The scene's change callbacks only raise flags, and
 * MainUpdate repaints once, after telemetry and scripts, when a flag is up. Element actions read
 * LastSelectedElement, open a modal or side-panel document, and then clear the selection; the
 * search box, side panels and widgets screen keep their state here too.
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Point = System.Windows.Point;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    // The scheme document's services, state and commands, and the members it shares with the CIM
    // scheme document (written after CimSchemeDocumentViewModel, which the scheme document mirrors).
    public sealed partial class SchemeDocumentViewModel : IHaveWidgetsScreen, IWidgetsScreenOwner
    {
        /// <summary>
        /// The document kind that UpdateContent passes to DocumentHelper and puts into its
        /// DocumentDto.
        /// </summary>
        private const AppBaseNs.DataServices.DocumentType DocType = AppBaseNs.DataServices.DocumentType.Scheme;

        private readonly IOikDataApi _api;
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAppTimers _appTimers;
        private readonly IUserService _userService;
        private readonly IMqService _mqService;
        private readonly IServerService _serverService;
        private readonly SchemeTmService _schemeTmService;
        private readonly ITmAnalogService _tmAnalogService;
        private readonly SchemePlacardsService _schemePlacardsService;
        private readonly SchemeBindingsService _schemeBindingsService;

        private readonly Timer _elementToolTipTimer;
        /// <summary>
        /// This is the number of ExtraUpdate rounds between reloads of telemetry info, and zero or
        /// less turns the reload off. For example, 5 with the 60-second pause reloads the info
        /// about every five minutes or more.
        /// </summary>
        private readonly int _extraUpdateTelemetryInfoTicksRequired;
        /// <summary>
        /// Counts ExtraUpdate rounds since the last info reload. It goes back to 0 only after a
        /// reload that succeeded.
        /// </summary>
        private int _extraUpdateTelemetryInfoCurrentTick;
        private readonly bool _isScriptLogAllowed;
        private readonly string _openPngCustomCommandText;
        private readonly string _openPngCustomCommandTitle;
        private readonly bool _deferTelemetryInfoUpdate;

        private ISchemeDocumentView? _view;
        private Scene? _scene;
        private SchemeTools? _tools;
        private TmAddr? _tmAddrToHighlight;
        private int _elementToHighlight;
        private string? _elementNameToHighlight;
        private MainUpdateService? _mainUpdateService;
        private ExtraUpdateService? _extraUpdateService;
        private ScriptTickService? _scriptTickService;
        private bool _isViewPinched;
        private bool _isViewDragged;
        private bool _isNavigatorViewDragged;
        private Element? _elementToolTip;
        private SideScreenItem? _scriptEditorScreen;
        private float _navigatorMaxWidth;
        private float _navigatorMaxHeight;
        private ElementPlacard? _pannedPlacard;
        private int _previousOffsetX;
        private int _previousOffsetY;
        private ISchemeScriptEditorDocument? _scriptEditorDocument;
        private bool _scriptPropertyChanged;
        private ISchemeBindingsEditorDocument? _bindingsEditorDocument;
        private SideScreenItem? _bindingsEditorScreen;
        /// <summary>
        /// Raised by the scene's change callbacks and by script runs.
        /// InvalidateCanvasAfterUpdateIfNeeded clears the telemetry and script flags when it
        /// repaints.
        /// </summary>
        private bool _sceneTelemetryChanged;
        private bool _sceneTopologyChanged;
        /// <summary>
        /// A pause in milliseconds after each ExtraUpdate round. Because it runs after the round,
        /// rounds start at least a minute apart, plus however long the round itself takes.
        /// </summary>
        private const int ExtraUpdateInterval = 60000;

        // Backing fields of the properties in the other pieces.
        private int _schemeId;
        private Guid _documentId;
        private string _documentName;
        private int? _docGroupId;
        private int _pageId;
        private float _scale;
        private int _mainUpdateInterval;
        private SchemeSettings? _schemeSettings;
        private SchemeExtraInfo? _schemeExtraInfo;
        private bool _isZoomMenuVisible;
        private bool _isBusy;
        private string? _busyContent;
        private string? _loadErrorMessage;
        private bool _isContainerVisible;
        private bool _isTelemetryInfoLoading;
        private bool _canUserEditScheme;
        private SchemeBindingMode? _selectedBindingMode;
        private bool _isEditMode;
        private Element? _lastSelectedElement;
        private float _x;
        private float _y;
        private bool _isNavigatorVisible;
        private float _navigatorWidth;
        private float _navigatorHeight;
        private System.Windows.HorizontalAlignment _navigatorHorizontalAlignment;
        private System.Windows.VerticalAlignment _navigatorVerticalAlignment;
        private float _navigatorScale;
        private bool _isPlacardPanMode;
        private bool _isRetroMode;
        private DateTime _retroModeTime;
        private SchemeRetroTimeStepOption _selectedRetroTimeStep;
        private bool _isScriptEditorAvailable;
        private bool _isScriptLogViewerAvailable;
        private bool _isScriptLogActive;
        private TmAddr _quickBindingTmAddr;
        private Tob _quickBindingParentTob;
        private string _quickBindingName;
        private bool _isQuickBindingActive;
        private bool _isUseParentForQuickBindingActive;
        private ICommand _zoomOutCommand;
        private ICommand _zoom1Command;
        private ICommand _moveLeftCommand;
        private ICommand _moveUpCommand;
        private ICommand _moveRightCommand;
        private ICommand _moveDownCommand;
        private ICommand _openSearchContainerCommand;
        private ICommand _searchNextCommand;
        private ICommand _toggleIsSearchCaseSensitiveCommand;
        private ICommand _toggleIsSearchWholeWordCommand;
        private ICommand _zoomInCommand;
        private ICommand _addMainTmBindingFromClipboardCommand;
        private ICommand _addExtraTmBindingFromClipboardCommand;
        private ICommand _requestTopologyVoltageTraceCommand;
        private ICommand _requestTopologyGroundTraceCommand;
        private ICommand _requestTopologyAdjacentSectionCommand;
        private ICommand _openVideoCommand;
        private ICommand _openMapPlacemarkCommand;
        private ICommand _updateTelemetryInfoCommand;
        private ICommand _openPngCustomCommand;
        private ICommand _saveSceneToFileCommand;
        private ICommand _saveSceneVisibleFragmentToFileCommand;
        private ICommand _updateContentCommand;
        private ICommand _convertDeprecatedModusBindingsCommand;
        private ICommand _saveSchemeDefaultCoordsCommand;
        private ICommand _deleteSchemeDefaultCoordsCommand;
        private ICommand _removeGapPlacardCommand;
        private ICommand _addGroundPlacardCommand;
        private ICommand _removeGroundPlacardCommand;
        private ICommand _addParentBindingFromClipboardCommand;

        private ICommand EditTechBindingsCommand { get; set; }
        private ICommand OpenBindingsCommand { get; set; }
        private ICommand AddGapPlacardCommand { get; set; }
        private ICommand OpenTmTagListCommand { get; set; }
        private ICommand OpenDocumentInOverviewCommand { get; set; }
        private ICommand OpenDocumentInThisTabCommand { get; set; }
        private ICommand OpenDocumentInNewTabCommand { get; set; }
        private ICommand OpenDocumentWithGlobalDocIdCommand { get; set; }
        private ICommand StartProcessCommand { get; set; }
        private ICommand InvokeScriptCommand { get; set; }
        private ICommand TelecontrolCommand { get; set; }
        private ICommand TeleregulationCommand { get; set; }
        private ICommand SwitchStatusManuallyCommand { get; set; }
        private ICommand SetStatusBackdateManuallyCommand { get; set; }
        private ICommand AckStatusCommand { get; set; }
        private ICommand InputBreakerSwitchCommand { get; set; }
        private ICommand SetAnalogManuallyCommand { get; set; }
        private ICommand SetAnalogBackdateManuallyCommand { get; set; }
        private ICommand UpdateAnalogTechPropertiesCommand { get; set; }
        private ICommand OpenAlarmsCommand { get; set; }
        private ICommand OpenChartCommand { get; set; }
        private ICommand OpenEventsArchiveCommand { get; set; }
        private ICommand OpenReportCommand { get; set; }
        private ICommand CopyNameToClipboardCommand { get; set; }
        private ICommand CopyTmAddrToClipboardCommand { get; set; }
        private ICommand AddToQuickListCommand { get; set; }
        private ICommand CopyTobToClipboardCommand { get; set; }
        private ICommand CopyCimGuidToClipboardCommand { get; set; }
        private ICommand CopyScriptPropertyToClipboardCommand { get; set; }
        private ICommand OpenPlacardsCommand { get; set; }
        private ICommand OpenBindingsEditorCommand { get; set; }
        private ICommand PermitGroundCommand { get; set; }
        private ICommand ForbidGroundCommand { get; set; }
        private ICommand AddPlacardCommand { get; set; }

        public async Task OpenTmStatus()
        {
            // With mouse actions disabled, it returns before the selection is cleared, so the
            // selection stays as it was.
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            if (LastSelectedElement.HasMainTmStatus)
            {
                // The dialog gets its owner, the status, the object and the placards flag before
                // Prepare. Both Prepare steps are awaited, so the modal opens already filled.
                var doc = _infr.MakeDocumentByIoC<ISchemeTmStatusDocument>()
                    .SetOwner(this)
                    .SetInput(LastSelectedElement.MainTmStatus)
                    .SetTob(LastSelectedElement.TobOrPseudo)
                    .SetHasPlacards(LastSelectedElement.HasPlacards);
                await doc.Prepare();
                await doc.PrepareBindings(LastSelectedElement.Bindings);
                await PrepareModalService().ShowAsync(doc);
            }
            // The selection is cleared after the modal closes, and also when the element has no
            // main status and nothing was shown.
            LastSelectedElement = null;
        }

        public async Task OpenTmAnalog()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            // An element without a main analog only loses its selection; the same holds for accums
            // in OpenTmAccum.
            if (LastSelectedElement.HasMainTmAnalog)
            {
                await _schemeTmService.OpenAnalog(LastSelectedElement.MainTmAnalog);
            }
            LastSelectedElement = null;
        }

        public async Task OpenTmAccum()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            if (LastSelectedElement.HasMainTmAccum)
            {
                await _schemeTmService.OpenAccum(LastSelectedElement.MainTmAccum);
            }
            LastSelectedElement = null;
        }

        private async Task OpenPlacards()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            // The element is read once, so the modal's input does not depend on how the selection
            // changes later.
            var element = LastSelectedElement;
            await PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ISchemePlacardsDocument>()
                .SetOwner(this)
                .SetInput(element, element.TobOrPseudo));
            LastSelectedElement = null;
        }

        private async Task OpenBindings()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            var selectedElement = LastSelectedElement;
            await PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ISchemeBindings>()
                .SetOwner(this)
                .SetInput(LastSelectedElement.Bindings, SelectedBindingsMode));
            // The selection is cleared only if it is still the element whose bindings were shown.
            // If another element was selected while the modal was open, that selection survives.
            if (LastSelectedElement == selectedElement)
            {
                LastSelectedElement = null;
            }
        }

        private void RegisterSideScreen()
        {
            SideScreen = new SideScreen {Parent = this};
        }

        private void RegisterWidgetsScreen()
        {
            WidgetsScreen = new WidgetsScreen(this);
        }

        public void FitToWindow() => FitTo(FitToDimension.Window);

        private void UnackedBlink(bool isPhaseOn)
        {
            // Only blinking styles for unacked items switch the phase. With any other style,
            // IsUnackedBlinkPhaseOn keeps its last value.
            if (!SchemeSettings.SchemeUnackedStyle.IsBlinking())
            {
                return;
            }
            IsUnackedBlinkPhaseOn = isPhaseOn;
        }

        private async Task DeleteTelemetrySets()
        {
            // Each set is deleted only if its name was set, and the name is then emptied, so
            // calling this twice deletes nothing the second time.
            if (!string.IsNullOrEmpty(_tmStatusesNamedSet))
            {
                await _api.DeleteTmTagNamedSet(_tmStatusesNamedSet, TmType.Status);
                _tmStatusesNamedSet = string.Empty;
            }
            if (!string.IsNullOrEmpty(_tmAnalogsNamedSet))
            {
                await _api.DeleteTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog);
                _tmAnalogsNamedSet = string.Empty;
            }

            if (!string.IsNullOrEmpty(_tmAccumsNamedSet))
            {
                await _api.DeleteTmTagNamedSet(_tmAccumsNamedSet, TmType.Accum);
                _tmAccumsNamedSet = string.Empty;
            }
        }

        private async Task CreateTelemetrySets(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            // All three set names share one prefix: the user id and 8 random characters. The
            // suffixes _s, _a and _c mark the type; for user 7 the status set is "7_" plus the
            // random part plus "_s". A type with no indexed tags gets no set, and its name field
            // is left as it was.
            var randomIdPart = $"{_userService.GetUserId()}_{StringUtil.GenerateRandomString(8)}";
            if (scene.IndexedTmStatuses.Count > 0)
            {
                _tmStatusesNamedSet = $"{randomIdPart}_s";
                await _api.CreateTmTagNamedSet(_tmStatusesNamedSet, TmType.Status, scene.IndexedTmStatuses.Values);
            }
            if (scene.IndexedTmAnalogs.Count > 0)
            {
                _tmAnalogsNamedSet = $"{randomIdPart}_a";
                await _api.CreateTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog, scene.IndexedTmAnalogs.Values);
            }
            if (scene.IndexedTmAccums.Count > 0)
            {
                _tmAccumsNamedSet = $"{randomIdPart}_c";
                await _api.CreateTmTagNamedSet(_tmAccumsNamedSet, TmType.Accum, scene.IndexedTmAccums.Values);
            }
        }

        private async Task MainUpdate()
        {
            // Telemetry is read first so the script update sees the new values. After that, one
            // repaint happens only if telemetry or a script property changed.
            await UpdateTelemetry();
            InvokeScriptUpdate();
            InvalidateCanvasAfterUpdateIfNeeded();
        }

        private async Task ExtraUpdate()
        {
            // Topology and placards are updated at the same time. Awaiting both lets a failure in
            // either reach the loop's catch, and then the tick counter below is not advanced for
            // that round.
            await Task.WhenAll(UpdateModelTopology(_scene), UpdatePlacardsAndPermittedGrounds());
            // Telemetry info is reloaded on every Nth extra round. With N = 3 the counter goes 1,
            // 2, 3, then reloads and resets to 0.
            if (_extraUpdateTelemetryInfoTicksRequired > 0)
            {
                _extraUpdateTelemetryInfoCurrentTick++;
                if (_extraUpdateTelemetryInfoCurrentTick >= _extraUpdateTelemetryInfoTicksRequired)
                {
                    await UpdateTelemetryInfo();
                    _extraUpdateTelemetryInfoCurrentTick = 0;
                }
            }
        }

        private void UpdateWidgetsAppearance()
        {
            WidgetsScreen.UpdateAppearance();
        }


        private const float ScaleStep = 1.2f;

        /// <summary>
        /// A ground placard is put where the element's permitted ground stands (as the context
        /// menu's "add ground" does for a permitted element).
        /// </summary>
        private async Task AddPermittedGround()
        {
            CloseCanvasToolTip();
            var element = LastSelectedElement;
            if (element?.PermittedGround == null)
                return;
            // The ground placard is validated for the element before anything is stored. It is
            // placed at the position and scale of the element's permitted-ground placard, under
            // the element's object or pseudo-object.
            if (await _schemePlacardsService.ValidateGroundPlacardForElement(element))
                await _schemePlacardsService.AddPermittedGround(element.TobOrPseudo,
                    element.PermittedGround.Placard.Position, element.PermittedGround.Placard.Scale);
            // The selection is cleared whether or not validation passed. It is kept only when the
            // element has no permitted ground and the method returns early.
            LastSelectedElement = null;
        }

        private const int ToolTipTimeout = 1000;

        private float CorrectedY(float y)
        {
            // Turns a view coordinate into a scheme coordinate: the pan offset is taken off and
            // the result is divided by the scale. With Y = 50, Scale = 2 and y = 250, the result
            // is 100. CorrectedX works the same way with X.
            return (y - Y) / Scale;
        }

        private float CorrectedX(float x)
        {
            return (x - X) / Scale;
        }

        public SideScreen SideScreen
        {
            get => _sideScreen;
            private set
            {
                // Setters in this class notify only on a real change, so assigning the same value
                // raises no PropertyChanged.
                if (Equals(_sideScreen, value))
                {
                    return;
                }
                _sideScreen = value;
                OnPropertyChanged(nameof(SideScreen));
            }
        }


        public void OpenSearchContainer()
        {
            // The zoom menu, side panel, tooltip and search box are closed first. The box is then
            // shown again, with focus in its text.
            CloseExtra();
            IsSearchContainerVisible = true;
            _view.FocusOnSearchText();
            // Results from an earlier search can still be held, so CanSearchNext is refreshed when
            // the box opens.
            NotifyOfPropertyChange(() => CanSearchNext);
        }

        public void SearchNext()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                return;
            }
            if (SearchResults.Count == 0)
            {
                ShowToast("По тексту поиска ничего не найдено");
                return;
            }
            // CurrentSearchResultIndex counts from 1, with 0 meaning nothing shown yet. It wraps
            // past the end: with 3 results the steps run 1, 2, 3, 1.
            CurrentSearchResultIndex++;
            if (CurrentSearchResultIndex > SearchResults.Count)
            {
                CurrentSearchResultIndex = 1;
            }
            TryFocusOnElement(SearchResults.ElementAtOrDefault(CurrentSearchResultIndex - 1)?.Element);
        }

        private void ToggleIsSearchCaseSensitive()
        {
            // The case and whole-word toggles act on the inline search box when it is visible.
            // Otherwise they act on the side-panel search when that panel is open. In any other
            // case they do nothing.
            if (IsSearchContainerVisible)
            {
                IsSearchCaseSensitive = !IsSearchCaseSensitive;
            }
            else if (_searchScreen?.IsOpened ?? false)
            {
                if (_searchDocument != null)
                {
                    _searchDocument.IsSearchCaseSensitive = !_searchDocument.IsSearchCaseSensitive;
                }
            }
        }

        private void ToggleIsSearchWholeWord()
        {
            if (IsSearchContainerVisible)
            {
                IsSearchWholeWord = !IsSearchWholeWord;
            }
            else if (_searchScreen?.IsOpened ?? false)
            {
                if (_searchDocument != null)
                {
                    _searchDocument.IsSearchWholeWord = !_searchDocument.IsSearchWholeWord;
                }
            }
        }

        public void ZoomIn() => ZoomUpView();

        public void ZoomOut() => ZoomDownView();

        /// <summary>
        /// The factor passed is 1/Scale, for example 0.4 when the scale is 2.5.
        /// </summary>
        public void Zoom1() => ZoomView(1f / Scale);

        private const float MoveStep = 20f;

        /// <summary>
        /// This differs from UpdateTelemetry in that it reads all values of each set, not only the
        /// changed ones. A null response counts as no records, and only types with indexed tags are
        /// queried.
        /// </summary>
        private async Task ForceUpdateTelemetry(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            Logger.Verbose("Force update telemetry");
            using (Logger.OperationAt(Serilog.Events.LogEventLevel.Debug).Time("ALL TELEMETRY UPDATED"))
            {
                if (scene.IndexedTmStatuses.Count > 0)
                {
                    scene.UpdateChangedTmStatuses(await _api.GetTmStatusNamedSetAllValues(_tmStatusesNamedSet) ?? Array.Empty<TmStatusRecord>());
                }
                if (scene.IndexedTmAnalogs.Count > 0)
                {
                    scene.UpdateChangedTmAnalogs(await _api.GetTmAnalogNamedSetAllValues(_tmAnalogsNamedSet) ?? Array.Empty<TmAnalogRecord>());
                }
                if (scene.IndexedTmAccums.Count > 0)
                {
                    scene.UpdateChangedTmAccums(await _api.GetTmAccumNamedSetAllValues(_tmAccumsNamedSet) ?? Array.Empty<TmAccumRecord>());
                }
            }
        }

        private async Task ForceUpdateTelemetry()
        {
            if (_scene == null)
            {
                return;
            }
            await ForceUpdateTelemetry(_scene);
        }

        /// <summary>A scheme in the model names its objects as the model (oik_tob) does.</summary>
        private async Task UpdateModelInfo(Scene scene)
        {
            // Only schemes that are in the model take names from it. Names are looked up by each
            // object's type and number, and objects missing from the lookup keep the names they
            // have.
            if (!scene.IsInModel)
                return;
            var names = await _infr.DbService.GetSchemeTobNames(SchemeId);
            foreach (var tob in scene.Tobs)
                if (names.TryGetValue((tob.Type, tob.Object), out var name))
                    tob.Name = name;
        }

        /// <summary>
        /// Each customization is mapped and added to the scene. The scene's existing customizations
        /// are not cleared first.
        /// </summary>
        private async Task UpdateSchemeCustomizations(Scene scene)
        {
            (await _infr.DbService.GetSchemeCustomizations())
                .ForEach(dto => scene.AddCustomization(dto.MapToEntity()));
        }

        /// <summary>
        /// Reads only the values changed since the last read of each named set, so
        /// CreateTelemetrySets must have created the sets first. The scene's Update methods then
        /// fire the change callbacks below.
        /// </summary>
        private async Task UpdateTelemetry(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            Logger.Verbose("Update telemetry");
            using (Logger.OperationAt(Serilog.Events.LogEventLevel.Verbose).Time("TELEMETRY UPDATED"))
            {
                if (scene.IndexedTmStatuses.Count > 0)
                {
                    scene.UpdateChangedTmStatuses(await _api.GetTmStatusNamedSetUpdatedValues(_tmStatusesNamedSet) ?? Array.Empty<TmStatusRecord>());
                }
                if (scene.IndexedTmAnalogs.Count > 0)
                {
                    scene.UpdateChangedTmAnalogs(await _api.GetTmAnalogNamedSetUpdatedValues(_tmAnalogsNamedSet) ?? Array.Empty<TmAnalogRecord>());
                }
                if (scene.IndexedTmAccums.Count > 0)
                {
                    scene.UpdateChangedTmAccums(await _api.GetTmAccumNamedSetUpdatedValues(_tmAccumsNamedSet) ?? Array.Empty<TmAccumRecord>());
                }
            }
        }

        private async Task UpdateTelemetry()
        {
            if (_scene == null)
            {
                return;
            }
            await UpdateTelemetry(_scene);
        }

        private void SceneTobChanged(Tob tob)
        {
            // Any object change marks the topology as changed. Only elements that depend on
            // topology recompute it at once.
            _sceneTopologyChanged = true;
            if (tob.Reference is Element element && element is IDependableOnTopologyElement topologyElement)
            {
                topologyElement.UpdateTopology();
            }
        }

        private void SceneTmStatusChanged(TmStatus tmStatus)
        {
            _sceneTelemetryChanged = true;
        }

        private void SceneTmAnalogChanged(TmAnalog tmAnalog)
        {
            // The analog's Reference holds the list of elements bound to it, if there is one.
            // Those elements rebuild their text now, so the next repaint shows the new value; a
            // reference of any other kind is skipped.
            _sceneTelemetryChanged = true;
            (tmAnalog.Reference as List<Element>)?.ForEach(element =>
            {
                if (element is IAnalogElement analogElement)
                {
                    analogElement.UpdateText();
                }
            });
        }

        private void SceneTmAccumChanged(TmAccum tmAccum)
        {
            _sceneTelemetryChanged = true;
            (tmAccum.Reference as List<Element>)?.ForEach(element =>
            {
                if (element is IAnalogElement analogElement)
                {
                    analogElement.UpdateText();
                }
            });
        }

        private async void StartDeferredTelemetryInfoUpdate(Scene scene)
        {
            // While one load runs, further calls return at once. A scene without telemetry has
            // nothing to load.
            if (IsTelemetryInfoLoading || !scene.HasTelemetry)
            {
                return;
            }

            IsTelemetryInfoLoading = true;
            try
            {
                await UpdateTelemetryInfo(scene);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка фоновой загрузки номенклатуры схемы");
                ShowToastError("Ошибка фоновой загрузки номенклатуры схемы, попробуйте обновить вручную");
            }
            finally
            {
                IsTelemetryInfoLoading = false;
                InvalidateCanvas();
            }
        }

        private void InitializeSideScreens()
        {
            InitializeCatalogDocument();
            InitializeTmDocument();
            InitializeScriptLogDocument();
            InitializeSearchDocument();
            InitializeScriptEditorDocument();
        }

        private void InitializeScriptEditorDocument()
        {
            _scriptEditorScreen = SideScreen.AddItem(VarKeys.SchemeScriptEditor);
            // If the side item is missing or its document has another type, the field stays null,
            // and its users check for null.
            _scriptEditorDocument = _scriptEditorScreen?.GetDocument() as ISchemeScriptEditorDocument;
            _scriptEditorDocument?.SetOwner(this);
        }

        private async Task ReloadWidgets()
        {
            await WidgetsScreen.ReloadWidgets();
        }

        public async void UpdateContent()
        {
            // Builds the descriptor of this document for the editor. DocumentHelper.UpdateContent
            // returns whether the content was written back.
            var dto = new DocumentDto { Id = DocumentId, Name = DocumentName, DocType = DocType };
            var documentHelper = DocumentHelper.Create(DocType);
            try
            {
                ShowToast("Открывается редактор, вы можете продолжать работу с документом");
                if (await documentHelper.UpdateContent(dto, true))
                {
                    // Once the changes are stored, the user is asked about reloading, unless the
                    // document is being disposed. If the user declines, the loaded scheme stays as
                    // it is until the next reload.
                    if (!InDisposing && await GetRelevantModalService().ConfirmAsync(
                            new ConfirmDialogOptions {
                                Content = "Изменения записаны в базу, обновить содержимое сейчас?",
                                OkButtonContent = "Обновить сейчас",
                                CancelButtonContent = "Обновлю самостоятельно позже"
                            }))
                    {
                        ReloadDocument();
                    }
                }
                else
                {
                    ShowToast("Файл не изменен");
                }
            }
            catch (Exception ex)
            {
                // Any failure, in the editor or in the reload prompt, ends up as an error toast,
                // because an async void method cannot pass it on to a caller.
                ShowToastError(ex.Message);
            }
        }

        public void HideSideScreen()
        {
            SideScreen.HidePanel();
            // Hiding the panel also drops the selection, so actions that work on the selected
            // element have nothing to act on.
            LastSelectedElement = null;
        }

        public async Task ReOpenModalWindow(IDocument document)
        {
            await PrepareModalService().ShowAsync(document);
        }

        private void ToggleSideScreenTm()
        {
            // Shows every status, analog and accum of the scene under one fixed title. It relies
            // on _scene being loaded.
            ToggleSideScreenTm(
                _scene.IndexedTmStatuses.Values.ToList(),
                _scene.IndexedTmAnalogs.Values.ToList(),
                _scene.IndexedTmAccums.Values.ToList(),
                "Телеметрия схемы");
        }

        public void ToggleSideScreenTm(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums, string name)
        {
            // The input is set before the panel toggles, so the panel opens with the new lists.
            _tmDocument.SetInput(statuses, analogs, accums, name);                        
            SideScreen.TogglePanel(_tmScreen);
        }

        private async Task UpdateTelemetryInfo(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            Logger.Verbose("Update telemetry info");
            using (Logger.OperationAt(Serilog.Events.LogEventLevel.Verbose).Time("TELEMETRY INFO UPDATED"))
            {
                // The three loads run at the same time and are awaited together. A failure in one
                // still lets the others finish before the exception comes out.
                await Task.WhenAll(
                    _api.UpdateStatusesPropertiesAndClassData(scene.IndexedTmStatuses),
                    _api.UpdateAnalogsPropertiesAndClassData(scene.IndexedTmAnalogs),
                    _api.UpdateAccumsPropertiesAndClassData(scene.IndexedTmAccums));
            }
        }

        public async Task UpdateTelemetryInfo()
        {
            if (_scene == null)
            {
                return;
            }
            await UpdateTelemetryInfo(_scene);
        }

        public void ToggleTm()
        {
            // The zoom menu, tooltip and search box close, but the side panel is left alone, so
            // the toggle can still open or close it.
            CloseExtra(true, false);
            ToggleSideScreenTm();
        }

        public List<SearchResult> FindElementsBySearch(string searchText, bool isSearchCaseSensitive, bool isSearchWholeWord)
        {
            return _scene.FindElementsBySearch(searchText, isSearchCaseSensitive, isSearchWholeWord);
        }


        private SideScreen _sideScreen;

        public void SaveSchemeToFile() => SaveSceneToFile();

        public void SaveSchemeVisibleFragmentToFile() => SaveSceneVisibleFragmentToFile();

        /// <summary>The scheme chosen in the side catalogue opens in this document.</summary>
        public void OpenNewSchemeFromSideCatalog(VarKey key)
        {
            // The change of document is started without waiting for it. Passing a null context
            // means the change carries no SchemeContext.
            _ = TryChangeDocIdAsync(key, null);
        }

        /// <summary>The object's bindings are reloaded and its bindings editor shows them again.</summary>
        public Task UpdateBindingsAndReOpenEditor(TmTechObject tmTechObject) =>
            UpdateBindingsAndRefreshEditor(new Tob((int)tmTechObject.Scheme, (int)tmTechObject.Type, (int)tmTechObject.Object));

        public bool IsSearchContainerVisible
        {
            get => _isSearchContainerVisible;
            private set
            {
                if (_isSearchContainerVisible == value)
                {
                    return;
                }
                _isSearchContainerVisible = value;
                OnPropertyChanged(nameof(IsSearchContainerVisible));
            }
        }

        private bool _isSearchContainerVisible;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // The comparison is ordinal, so a change of letter case alone reruns the search.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                OnSearchTextChanged();
                OnPropertyChanged(nameof(SearchText));
            }
        }

        private string _searchText;

        public int CurrentSearchResultIndex
        {
            get => _currentSearchResultIndex;
            private set
            {
                if (_currentSearchResultIndex == value)
                {
                    return;
                }
                _currentSearchResultIndex = value;
                OnPropertyChanged(nameof(CurrentSearchResultIndex));
            }
        }

        private int _currentSearchResultIndex;

        /// <summary>
        /// This becomes true only after UpdateSearchResults has filled the results. Callers refresh
        /// it with NotifyOfPropertyChange because it has no setter.
        /// </summary>
        public bool CanSearchNext => SearchResults.Count > 0;

        public bool IsSearchCaseSensitive
        {
            get => _isSearchCaseSensitive;
            set
            {
                if (_isSearchCaseSensitive == value)
                {
                    return;
                }
                _isSearchCaseSensitive = value;
                OnIsSearchCaseSensitiveChanged();
                OnPropertyChanged(nameof(IsSearchCaseSensitive));
            }
        }

        private bool _isSearchCaseSensitive;

        public bool IsSearchWholeWord
        {
            get => _isSearchWholeWord;
            set
            {
                if (_isSearchWholeWord == value)
                {
                    return;
                }
                _isSearchWholeWord = value;
                OnIsSearchWholeWordChanged();
                OnPropertyChanged(nameof(IsSearchWholeWord));
            }
        }

        private bool _isSearchWholeWord;

        /// <summary>
        /// Every part is closed unless its flag is false. ToggleTm, for example, keeps the side
        /// panel open so the panel's own toggle can act on it.
        /// </summary>
        private void CloseExtra(bool closeZoomMenu = true, bool closeSideScreen = true, bool closeCanvasToolTip = true, bool closeSearchContainer = true)
        {
            if (closeZoomMenu)
            {
                IsZoomMenuVisible = false;
            }
            if (closeSideScreen)
            {
                SideScreen.HidePanel();
            }
            if (closeCanvasToolTip)
            {
                CloseCanvasToolTip();
            }
            if (closeSearchContainer)
            {
                CloseSearchContainer();
            }
        }

        private SideScreenItem _searchScreen;

        private ISchemeSearchDocument _searchDocument;

        private void InitializeSearchDocument()
        {
            _searchScreen = SideScreen.AddItem(VarKeys.SchemeSearch);
            _searchDocument = _searchScreen?.GetDocument() as ISchemeSearchDocument;
            _searchDocument?.SetOwner(this);
        }

        private SideScreenItem _tmScreen;

        private ISchemeTmDocument _tmDocument;

        private void InitializeTmDocument()
        {
            _tmScreen = SideScreen.AddItem(VarKeys.SchemeTm);
            _tmDocument = _tmScreen?.GetDocument() as ISchemeTmDocument;
            _tmDocument?.SetOwner(this);
        }

        private void InitializeCatalogDocument()
        {
            _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
        }

        private SideScreenItem _catalogScreen;

        private void InitializeScriptLogDocument()
        {
            _scriptLogScreen = SideScreen.AddItem(VarKeys.SchemeScriptLog);
            _scriptLogDocument = _scriptLogScreen?.GetDocument() as ISchemeScriptLogDocument;
            _scriptLogDocument?.SetOwner(this);
        }

        private SideScreenItem _scriptLogScreen;

        private ISchemeScriptLogDocument _scriptLogDocument;        

        /// <summary>
        /// Reloads the same document id with a fresh SchemeContext. The task is not awaited, so the
        /// reload goes on after this method returns.
        /// </summary>
        private void ReloadDocument()
        {
            TryChangeDocIdAsync(new VarKey(DocumentId), new SchemeContext());
        }

        private void InvalidateCanvasAfterUpdateIfNeeded()
        {
            // With no changes, there is no repaint. Otherwise both flags are cleared, and one
            // repaint covers telemetry and script changes together.
            if (!_sceneTelemetryChanged && !_scriptPropertyChanged)
            {
                return;
            }
            if (_sceneTelemetryChanged)
            {
                _sceneTelemetryChanged = false;
                Logger.Debug("Telemetry changes found");
            }
            if (_scriptPropertyChanged)
            {
                _scriptPropertyChanged = false;
                Logger.Debug("Script property changes found");
            }            
            InvalidateCanvas();
        }


        public WidgetsScreen WidgetsScreen
        {
            get => _widgetsScreen;
            private set
            {
                if (Equals(_widgetsScreen, value))
                {
                    return;
                }
                _widgetsScreen = value;
                // A second property name is notified as well, so bindings on either name refresh
                // when the screen changes.
                OnPropertyChanged("OptionalBindingWidgetsScreen");
                OnPropertyChanged(nameof(WidgetsScreen));
            }
        }

        private WidgetsScreen _widgetsScreen;


        IWidgetsScreen IHaveWidgetsScreen.WidgetsScreen => WidgetsScreen;

        double IWidgetsScreenOwner.DocumentScale => Scale;

        Point IWidgetsScreenOwner.DocumentOffset => new Point(X, Y);

        /// <summary>
        /// The widgets screen gets the view's canvas size, or 0 before a view is attached.
        /// </summary>
        double IWidgetsScreenOwner.CanvasWidth => _view?.GetCanvasWidth() ?? 0;

        double IWidgetsScreenOwner.CanvasHeight => _view?.GetCanvasHeight() ?? 0;

        public void OnSearchTextChanged()
        {
            // The three search settings rerun the search only while the inline box is visible. The
            // side-panel search keeps its own settings.
            if (IsSearchContainerVisible)
            {
                UpdateSearchResults();
            }
        }

        public void OnIsSearchCaseSensitiveChanged()
        {
            if (IsSearchContainerVisible)
            {
                UpdateSearchResults();
            }
        }

        public void OnIsSearchWholeWordChanged()
        {
            if (IsSearchContainerVisible)
            {
                UpdateSearchResults();
            }
        }

        public void CloseSearchContainer()
        {
            IsSearchContainerVisible = false;
        }

        private void UpdateSearchResults()
        {
            // The result list is rebuilt from scratch. The index goes back to 0, so the next
            // SearchNext moves to the first result.
            var foundElements = FindElementsBySearch(SearchText, IsSearchCaseSensitive, IsSearchWholeWord);
            SearchResults.Clear();
            SearchResults.AddRange(foundElements);
            CurrentSearchResultIndex = 0;
            NotifyOfPropertyChange(() => CanSearchNext);
        }


        private async void SaveSchemeDefaultCoords()
        {
            // Only edit mode may save defaults. The method is async void, so a failure in the
            // database write is not caught here.
            if (!IsEditMode)
                return;

            // The current view becomes the scheme's default view (as DeleteSchemeDefaultCoords
            // drops it).
            SchemeExtraInfo = new SchemeExtraInfo { DefaultX = X, DefaultY = Y, DefaultScale = Scale };
            // The stored value is the JSON of the DTO of the extra info, keyed by the document id;
            // it holds X, Y and Scale.
            await _infr.DbService.UpdateSchemeExtraInfo(DocumentId, JsonConvert.SerializeObject(SchemeExtraInfo.ToDto()));
            ShowToast("Текущие координаты и масштаб схемы сохранены по умолчанию");
        }

        /// <summary>The scheme's user list of telemetry opens in the telemetry side panel.</summary>
        public void ToggleTmTagList(Guid id)
        {
            // The list is looked up by id among the scene's user lists. If there is no scene or no
            // such list, an error toast is shown.
            var list = _scene?.TmTagLists.FirstOrDefault(l => l.Id == id);
            if (list == null)
            {
                ShowToastError("Пользовательский список не найден на схеме");
                return;
            }
            ToggleSideScreenTm(list.TmStatuses, list.TmAnalogs, list.TmAccums, list.Name);
        }

        private async Task OpenVideo(string name, string uri)
        {
            await PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ISchemeVideoDocument>()
                .SetOwner(this)
                .SetInput(name, uri));
        }

        private void ShowSideScreenBindingsEditor() => ShowBindingsEditor(false);

        private Task OpenTechBindingsEditor()
        {
            ShowBindingsEditor(true);
            return Task.CompletedTask;
        }

        /// <summary>The selected element's bindings open in the side panel's bindings editor.</summary>
        private void ShowBindingsEditor(bool techParamsOnly)
        {
            var element = LastSelectedElement;
            if (element == null)
                return;
            // The side item is created once, but its document is read again on every show. A
            // missing item or a document of the wrong type shows nothing.
            _bindingsEditorScreen ??= SideScreen.AddItem(VarKeys.SchemeBindingsEditor);
            _bindingsEditorDocument = _bindingsEditorScreen?.GetDocument() as ISchemeBindingsEditorDocument;
            if (_bindingsEditorDocument == null)
                return;
            _bindingsEditorDocument.SetOwner(this).SetInput(element.TobOrPseudo, element.Bindings);
            // Restricting to technical parameters is applied after SetInput, on the same document
            // that was just filled.
            if (techParamsOnly)
                _bindingsEditorDocument.SetTechParamsOnly();
            SideScreen.ShowPanel(_bindingsEditorScreen);
        }

        private class MainUpdateService : BackgroundService
        {
            private readonly SchemeDocumentViewModel _owner;

            public MainUpdateService(SchemeDocumentViewModel owner)
            {
                _owner = owner;
            }

            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        // A round's failure is logged and the loop goes on, so one bad poll does
                        // not stop the telemetry updates.
                        await _owner.MainUpdate();
                    }
                    catch (Exception ex)
                    {
                        _owner.Logger.Error(ex, "Ошибка основного циклического опроса схемы");
                    }

                    // The delay sits outside the try, so cancelling during the pause ends the
                    // loop. The interval is read again each round, so a new MainUpdateInterval
                    // takes effect at the next pause.
                    await Task.Delay(_owner.MainUpdateInterval, stoppingToken);
                }
            }
        }

        private class ExtraUpdateService : BackgroundService
        {
            private readonly SchemeDocumentViewModel _owner;

            public ExtraUpdateService(SchemeDocumentViewModel owner)
            {
                _owner = owner;
            }

            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        await _owner.ExtraUpdate();
                    }
                    catch (Exception ex)
                    {
                        _owner.Logger.Error(ex, "Ошибка дополнительного циклического опроса схемы");
                    }

                    // The extra loop has the same shape as the main loop but with the fixed
                    // one-minute pause.
                    await Task.Delay(ExtraUpdateInterval, stoppingToken);
                }
            }
        }

        private class ScriptTickService : BackgroundService
        {
            private readonly SchemeDocumentViewModel _owner;

            public ScriptTickService(SchemeDocumentViewModel owner)
            {
                _owner = owner;
            }

            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                // The scripts' tick runs at the interval the scheme's script asks for.
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        // The tick runs synchronously, and its exceptions are logged in the same
                        // way as those of the other loops.
                        _owner.InvokeScriptTick();
                    }
                    catch (Exception ex)
                    {
                        _owner.Logger.Error(ex, "Ошибка циклического вызова tick скрипта схемы");
                    }

                    // The interval is read again on each round, so a change to ScriptTickInterval
                    // applies from the next pause.
                    await Task.Delay(_owner.ScriptTickInterval, stoppingToken);
                }
            }
        }
    }
}
