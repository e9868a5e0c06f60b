/*
 * Shows one CIM scheme document on a canvas. Loading reads the scheme record, styles and element
 * library, builds a Scene and fills it with data before publishing it to _scene. While polling is
 * active, a main loop reads changed values through server-side named sets and runs scripts, and a
 * 60-second loop refreshes topology and placards. Scene events only raise flags, so the canvas
 * repaints at most once per pass. X, Y and Scale map screen pixels to scene coordinates for
 * painting, hit-testing, panning and zooming. LastSelectedElement is the shared selection that
 * clicks, menus and focus requests set and commands read. Retro mode swaps live polling for
 * historical values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using SerilogTimings.Extensions;
using SkiaSharp.Views.Desktop;
using Telerik.Windows.Input.Touch;
using Tin.Core.Commands;
using DocumentType = AppBaseNs.DataServices.DocumentType;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    /// <summary>
    /// Exported for MEF with a non-shared creation policy, so every opened scheme gets its own
    /// instance. The scene, named sets, timers and selection are therefore never shared between
    /// tabs.
    /// </summary>
    [Export(typeof(ICimSchemeDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RegularDocument(FactoryId = FactoryIds.CimScheme, DocumentType = typeof(ICimSchemeDocument), FactoryName = "CIM-Схема", IconKey = "|TabScheme")]        
    public sealed class CimSchemeDocumentViewModel : Document, ICimSchemeDocument, ISchemeSvgCimDocument, IHandle<EventAggregatorCimEquipment>, IHaveWidgetsScreen, IWidgetsScreenOwner
    {
        #region Constants

        /// <summary>
        /// Document type passed to DocumentHelper, both when reading the scheme DTO during load and
        /// when opening the external editor in UpdateContent.
        /// </summary>
        private const DocumentType DocType = DocumentType.SchemeCim;
        /// <summary>
        /// Zoom factor for one step. Zooming in multiplies Scale by 1.2 and zooming out by 1 / 1.2,
        /// so two steps in from 1 give 1.44 before ZoomView applies its snapping and clamping.
        /// </summary>
        private const float ScaleStep = 1.2f;
        /// <summary>
        /// Pan distance in screen pixels for one arrow hotkey. The step is added to X or Y, and it
        /// is refused when no part of the scene would remain visible.
        /// </summary>
        private const float MoveStep = 20f;
        /// <summary>
        /// Hover delay in milliseconds before the element tooltip opens. The script log also uses
        /// this constant as its size limit.
        /// </summary>
        private const int ToolTipTimeout = 1000;

        #endregion

        #region Dependencies

        /// <summary>
        /// _infr supplies the settings data context, the database service, dialog documents made
        /// through IoC, the shell's topology traces and the file and save-dialog helpers.
        /// </summary>
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        /// <summary>
        /// _api carries the server calls made here: named-set creation, polling and deletion, tag
        /// properties, acknowledgements and retro values.
        /// </summary>
        private readonly IOikDataApi _api;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// _appTimers is used only for the shared blink event that drives the unacknowledged-tag
        /// blink phase.
        /// </summary>
        private readonly IAppTimers _appTimers;
        /// <summary>
        /// _userService answers the rights checks used by menus and acks, and it supplies the user
        /// id that prefixes the named-set names.
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// _schemeTmService is given this document as owner in the constructor. It carries out the
        /// manual switch, backdate, ack, analog and accumulator actions for the selected element.
        /// </summary>
        private readonly SchemeTmService _schemeTmService;
        /// <summary>
        /// _tmAnalogService also gets this document as owner. It handles technical parameters and
        /// alarm settings, and it is handed UpdateTelemetryInfo as a callback.
        /// </summary>
        private readonly ITmAnalogService _tmAnalogService;
        /// <summary>
        /// _mqService delivers topology and placard change notifications. Its subscriptions are
        /// made in StartUpdateServices and removed in StopUpdateServices.
        /// </summary>
        private readonly IMqService _mqService;
        /// <summary>
        /// _serverService.IsConnectedChanged carries two handlers with different lifetimes.
        /// UpdateDataOnServerReconnect lasts one polling session, and
        /// CreateTelemetrySetsOnServerReconnect lasts from the first activation to the last
        /// deactivation.
        /// </summary>
        private readonly IServerService _serverService;

        #endregion

        #region Model

        /// <summary>
        /// The published scene. It stays null until the first successful load. Members that can run
        /// earlier guard it with ?., while others, such as the context menu, search and retro
        /// handlers, read it directly.
        /// </summary>
        private CimSchemeModel.Scene _scene;
        /// <summary>
        /// The attached view, or null when OnViewLoaded received a view of another type.
        /// </summary>
        private ISchemeDocumentView _view;

        /// <summary>
        /// Focus targets taken from the opening context. OnPollingActivated applies them on the
        /// first activation and then resets them.
        /// </summary>
        private TmAddr _tmAddrToHighlight;
        private Guid _elementToHighlight;
        private string _elementNameToHighlight;

        #endregion

        /// <summary>
        /// The constructor wires services, creates the screens, commands and tooltip timer, and
        /// copies user settings; no scene is loaded here. The readonly fields copied from user
        /// settings keep their values for the life of this instance.
        /// </summary>
        [ImportingConstructor]
        public CimSchemeDocumentViewModel(IOikDataApi api,
                                          IInfrastructure infr,
                                          IShell shell,
                                          IEventAggregator eventAggregator,
                                          IAppTimers appTimers,
                                          SchemeTmService schemeTmService,
                                          ITmAnalogService tmAnalogService,
                                          IUserService userService,
                                          IMqService mqService,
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
            // Both TM services receive this document as owner right after injection, before any
            // command that uses them can run.
            _schemeTmService.SetOwner(this);
            _tmAnalogService = tmAnalogService;
            _tmAnalogService.SetOwner(this);
            DisplayName = "Схема";
            // The side screen and widgets screen are created here rather than at load, because
            // OnActivate and OnDeactivate call into them without null checks.
            RegisterSideScreen();
            RegisterWidgetsScreen();
            // Commands are created once here, before any context or tool menu is built, so the
            // menus always reference these same instances.
            RegisterContextMenuCommands();
            RegisterHotKeysCommands();
            BindingModes = new BindableCollection<CimSchemeBindingMode>();
            // The tooltip timer is created idle with ElementToolTipTick as its callback.
            // HandleCanvasMouseMove arms it, and CloseCanvasToolTip stops it.
            _elementToolTipTimer = new Timer(ElementToolTipTick);
            // Scheme settings come from the application settings. They supply the scale limits,
            // startup location, unacked style and backdate menu flag used throughout this class.
            SchemeSettings = _infr.DataContext.GetAppSettings().MapToSchemeSettings();
            var userSettings = _infr.DataContext.GetUserSettings();
            // The main polling interval is passed to Task.Delay on every pass, so it is a value in
            // milliseconds.
            MainUpdateInterval = userSettings.SchemeTelemetryUpdateFrequency.GetInterval();
            // The number of 60-second extra cycles between automatic tag property refreshes. A
            // value of 0 or less turns that refresh off.
            _extraUpdateTelemetryInfoTicksRequired = userSettings.SchemeTelemetryInfoUpdateFrequency.GetIntervalInMinutes();
            _isScriptLogAllowed = userSettings.IsCalcScriptLogAllowed;
            _openPngCustomCommandText = userSettings.SchemeOpenPngCustomCommandText;
            _openPngCustomCommandTitle = userSettings.SchemeOpenPngCustomCommandTitle;
            _deferTelemetryInfoUpdate = userSettings.IsSchemeDeferredTelemetryInfoUpdate;
            // Navigator size limits, default visibility and screen corner are read from the same
            // user settings object.
            UpdateNavigatorSettings(userSettings);
        }

        #region Bindable

        private Guid _documentId;
        /// <summary>
        /// The scheme's Guid, taken from the document key during load. It is used for the DTO
        /// fetch, the scene, reloads, the editor and the widgets scheme id.
        /// </summary>
        public Guid DocumentId
        {
            get => _documentId;
            private set
            {
                if (_documentId == value)
                {
                    return;
                }
                _documentId = value;
                // A second notification under the name DocumentIdForModel lets bindings that use
                // that name refresh together with DocumentId.
                OnPropertyChanged("DocumentIdForModel");
                OnPropertyChanged(nameof(DocumentId));
            }
        }

        private string _documentName;
        /// <summary>
        /// Name from the scheme DTO. It is also used as the tab title, the default save file name
        /// and the base of the custom PNG file name.
        /// </summary>
        public string DocumentName
        {
            get => _documentName;
            private set
            {
                if (string.Equals(_documentName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _documentName = value;
                OnPropertyChanged(nameof(DocumentName));
            }
        }

        private int? _docGroupId;
        /// <summary>
        /// Group id of the scheme document, taken from its DTO, and it may be null. Most control
        /// rights in the context menus are checked against it.
        /// </summary>
        public int? DocGroupId
        {
            get => _docGroupId;
            private set
            {
                if (Equals(_docGroupId, value))
                {
                    return;
                }
                _docGroupId = value;
                OnPropertyChanged(nameof(DocGroupId));
            }
        }

        private bool _isBusy;
        /// <summary>
        /// Busy overlay flag. A load sets it before any work and clears it on success or failure,
        /// and the tiled export sets it around its loop.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private string _busyContent;
        /// <summary>
        /// Text shown on the busy overlay. Load and tiled export update it for each stage or each
        /// tile.
        /// </summary>
        public string BusyContent
        {
            get => _busyContent;
            set
            {
                if (string.Equals(_busyContent, value, StringComparison.Ordinal))
                {
                    return;
                }
                _busyContent = value;
                OnPropertyChanged(nameof(BusyContent));
            }
        }

        private string _loadErrorMessage;
        /// <summary>
        /// Error text for a failed load. It is set from the exception message and cleared at the
        /// start of each load.
        /// </summary>
        public string LoadErrorMessage
        {
            get => _loadErrorMessage;
            set
            {
                if (string.Equals(_loadErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _loadErrorMessage = value;
                OnPropertyChanged(nameof(LoadErrorMessage));
            }
        }

        /// <summary>
        /// Toggle buttons for binding modes, refilled after each load. The collection stays empty
        /// for overview documents and level-0 scenes.
        /// </summary>
        public IObservableCollection<CimSchemeBindingMode> BindingModes { get; }

        private CimSchemeBindingMode _selectedBindingMode;
        /// <summary>
        /// The currently checked mode, or null. SetBindingMode writes it and pushes the mode to the
        /// scene, and rebuilding the buttons resets it to null.
        /// </summary>
        public CimSchemeBindingMode SelectedBindingMode
        {
            get => _selectedBindingMode;
            private set
            {
                if (Equals(_selectedBindingMode, value))
                {
                    return;
                }
                _selectedBindingMode = value;
                // SelectedBindingsMode is derived from this property, so its notification is
                // raised as well.
                OnPropertyChanged(nameof(SelectedBindingsMode));
                OnPropertyChanged(nameof(SelectedBindingMode));
            }
        }

        /// <summary>
        /// The enum form of the selected mode, where no selection reads as None. Click handling and
        /// the bindings dialog use this value.
        /// </summary>
        public CimSchemeBindingsMode SelectedBindingsMode => SelectedBindingMode?.Id ?? CimSchemeBindingsMode.None;

        /// <summary>
        /// The shell's tool menu is the extra menu built by BuildExtraContextMenu, so it is empty
        /// until a scheme has loaded.
        /// </summary>
        public override IList<ItemBase> CollectToolMenu() => ExtraContextMenu;
        /// <summary>
        /// Per-element menu, cleared and rebuilt on each right click or tap-and-hold.
        /// </summary>
        public IObservableCollection<ItemBase> ContextMenu { get; } = new BindableCollection<ItemBase>();
        /// <summary>
        /// Tool menu items that act on the whole scheme: refreshes, highlight toggles and export
        /// commands.
        /// </summary>
        public IObservableCollection<ItemBase> ExtraContextMenu { get; } = new BindableCollection<ItemBase>();

        /// <summary>
        /// Each command property below is created once in RegisterContextMenuCommands and then
        /// handed to menu items by instance. The guarded setters follow the same pattern as the
        /// bindable properties above.
        /// </summary>
        private ICommand _TelecontrolCommand;
        private ICommand TelecontrolCommand
        {
            get => _TelecontrolCommand;
            set
            {
                if (Equals(_TelecontrolCommand, value))
                {
                    return;
                }
                _TelecontrolCommand = value;
                OnPropertyChanged(nameof(TelecontrolCommand));
            }
        }

        private ICommand _TeleregulationCommand;
        private ICommand TeleregulationCommand
        {
            get => _TeleregulationCommand;
            set
            {
                if (Equals(_TeleregulationCommand, value))
                {
                    return;
                }
                _TeleregulationCommand = value;
                OnPropertyChanged(nameof(TeleregulationCommand));
            }
        }

        private ICommand _SwitchStatusManuallyCommand;
        private ICommand SwitchStatusManuallyCommand
        {
            get => _SwitchStatusManuallyCommand;
            set
            {
                if (Equals(_SwitchStatusManuallyCommand, value))
                {
                    return;
                }
                _SwitchStatusManuallyCommand = value;
                OnPropertyChanged(nameof(SwitchStatusManuallyCommand));
            }
        }

        private ICommand _SetStatusBackdateManuallyCommand;
        private ICommand SetStatusBackdateManuallyCommand
        {
            get => _SetStatusBackdateManuallyCommand;
            set
            {
                if (Equals(_SetStatusBackdateManuallyCommand, value))
                {
                    return;
                }
                _SetStatusBackdateManuallyCommand = value;
                OnPropertyChanged(nameof(SetStatusBackdateManuallyCommand));
            }
        }

        private ICommand _AckStatusCommand;
        private ICommand AckStatusCommand
        {
            get => _AckStatusCommand;
            set
            {
                if (Equals(_AckStatusCommand, value))
                {
                    return;
                }
                _AckStatusCommand = value;
                OnPropertyChanged(nameof(AckStatusCommand));
            }
        }

        private ICommand _InputBreakerSwitchCommand;
        private ICommand InputBreakerSwitchCommand
        {
            get => _InputBreakerSwitchCommand;
            set
            {
                if (Equals(_InputBreakerSwitchCommand, value))
                {
                    return;
                }
                _InputBreakerSwitchCommand = value;
                OnPropertyChanged(nameof(InputBreakerSwitchCommand));
            }
        }

        private ICommand _SetAnalogManuallyCommand;
        private ICommand SetAnalogManuallyCommand
        {
            get => _SetAnalogManuallyCommand;
            set
            {
                if (Equals(_SetAnalogManuallyCommand, value))
                {
                    return;
                }
                _SetAnalogManuallyCommand = value;
                OnPropertyChanged(nameof(SetAnalogManuallyCommand));
            }
        }

        private ICommand _SetAnalogBackdateManuallyCommand;
        private ICommand SetAnalogBackdateManuallyCommand
        {
            get => _SetAnalogBackdateManuallyCommand;
            set
            {
                if (Equals(_SetAnalogBackdateManuallyCommand, value))
                {
                    return;
                }
                _SetAnalogBackdateManuallyCommand = value;
                OnPropertyChanged(nameof(SetAnalogBackdateManuallyCommand));
            }
        }

        private ICommand _UpdateAnalogTechPropertiesCommand;
        private ICommand UpdateAnalogTechPropertiesCommand
        {
            get => _UpdateAnalogTechPropertiesCommand;
            set
            {
                if (Equals(_UpdateAnalogTechPropertiesCommand, value))
                {
                    return;
                }
                _UpdateAnalogTechPropertiesCommand = value;
                OnPropertyChanged(nameof(UpdateAnalogTechPropertiesCommand));
            }
        }

        private ICommand _OpenAlarmsCommand;
        private ICommand OpenAlarmsCommand
        {
            get => _OpenAlarmsCommand;
            set
            {
                if (Equals(_OpenAlarmsCommand, value))
                {
                    return;
                }
                _OpenAlarmsCommand = value;
                OnPropertyChanged(nameof(OpenAlarmsCommand));
            }
        }

        private ICommand _OpenEventsArchiveCommand;
        private ICommand OpenEventsArchiveCommand
        {
            get => _OpenEventsArchiveCommand;
            set
            {
                if (Equals(_OpenEventsArchiveCommand, value))
                {
                    return;
                }
                _OpenEventsArchiveCommand = value;
                OnPropertyChanged(nameof(OpenEventsArchiveCommand));
            }
        }

        private ICommand _OpenChartCommand;
        private ICommand OpenChartCommand
        {
            get => _OpenChartCommand;
            set
            {
                if (Equals(_OpenChartCommand, value))
                {
                    return;
                }
                _OpenChartCommand = value;
                OnPropertyChanged(nameof(OpenChartCommand));
            }
        }

        private ICommand _OpenReportCommand;
        private ICommand OpenReportCommand
        {
            get => _OpenReportCommand;
            set
            {
                if (Equals(_OpenReportCommand, value))
                {
                    return;
                }
                _OpenReportCommand = value;
                OnPropertyChanged(nameof(OpenReportCommand));
            }
        }

        private ICommand _CopyNameToClipboardCommand;
        private ICommand CopyNameToClipboardCommand
        {
            get => _CopyNameToClipboardCommand;
            set
            {
                if (Equals(_CopyNameToClipboardCommand, value))
                {
                    return;
                }
                _CopyNameToClipboardCommand = value;
                OnPropertyChanged(nameof(CopyNameToClipboardCommand));
            }
        }

        private ICommand _CopyTmAddrToClipboardCommand;
        private ICommand CopyTmAddrToClipboardCommand
        {
            get => _CopyTmAddrToClipboardCommand;
            set
            {
                if (Equals(_CopyTmAddrToClipboardCommand, value))
                {
                    return;
                }
                _CopyTmAddrToClipboardCommand = value;
                OnPropertyChanged(nameof(CopyTmAddrToClipboardCommand));
            }
        }

        private ICommand _AddToQuickListCommand;
        private ICommand AddToQuickListCommand
        {
            get => _AddToQuickListCommand;
            set
            {
                if (Equals(_AddToQuickListCommand, value))
                {
                    return;
                }
                _AddToQuickListCommand = value;
                OnPropertyChanged(nameof(AddToQuickListCommand));
            }
        }

        private ICommand _CopyGuidToClipboardCommand;
        private ICommand CopyGuidToClipboardCommand
        {
            get => _CopyGuidToClipboardCommand;
            set
            {
                if (Equals(_CopyGuidToClipboardCommand, value))
                {
                    return;
                }
                _CopyGuidToClipboardCommand = value;
                OnPropertyChanged(nameof(CopyGuidToClipboardCommand));
            }
        }

        private ICommand _CopyScriptPropertyToClipboardCommand;
        private ICommand CopyScriptPropertyToClipboardCommand
        {
            get => _CopyScriptPropertyToClipboardCommand;
            set
            {
                if (Equals(_CopyScriptPropertyToClipboardCommand, value))
                {
                    return;
                }
                _CopyScriptPropertyToClipboardCommand = value;
                OnPropertyChanged(nameof(CopyScriptPropertyToClipboardCommand));
            }
        }

        private ICommand _OpenPlacardsCommand;
        private ICommand OpenPlacardsCommand
        {
            get => _OpenPlacardsCommand;
            set
            {
                if (Equals(_OpenPlacardsCommand, value))
                {
                    return;
                }
                _OpenPlacardsCommand = value;
                OnPropertyChanged(nameof(OpenPlacardsCommand));
            }
        }

        private ICommand _OpenBindingsCommand;
        private ICommand OpenBindingsCommand
        {
            get => _OpenBindingsCommand;
            set
            {
                if (Equals(_OpenBindingsCommand, value))
                {
                    return;
                }
                _OpenBindingsCommand = value;
                OnPropertyChanged(nameof(OpenBindingsCommand));
            }
        }

        private ICommand _OpenDocumentInNewTabCommand;
        private ICommand OpenDocumentInNewTabCommand
        {
            get => _OpenDocumentInNewTabCommand;
            set
            {
                if (Equals(_OpenDocumentInNewTabCommand, value))
                {
                    return;
                }
                _OpenDocumentInNewTabCommand = value;
                OnPropertyChanged(nameof(OpenDocumentInNewTabCommand));
            }
        }

        private ICommand _OpenDocumentInThisTabCommand;
        private ICommand OpenDocumentInThisTabCommand
        {
            get => _OpenDocumentInThisTabCommand;
            set
            {
                if (Equals(_OpenDocumentInThisTabCommand, value))
                {
                    return;
                }
                _OpenDocumentInThisTabCommand = value;
                OnPropertyChanged(nameof(OpenDocumentInThisTabCommand));
            }
        }

        private ICommand _OpenDocumentInOverviewCommand;
        private ICommand OpenDocumentInOverviewCommand
        {
            get => _OpenDocumentInOverviewCommand;
            set
            {
                if (Equals(_OpenDocumentInOverviewCommand, value))
                {
                    return;
                }
                _OpenDocumentInOverviewCommand = value;
                OnPropertyChanged(nameof(OpenDocumentInOverviewCommand));
            }
        }

        private ICommand _OpenDocumentWithGlobalDocIdCommand;
        private ICommand OpenDocumentWithGlobalDocIdCommand
        {
            get => _OpenDocumentWithGlobalDocIdCommand;
            set
            {
                if (Equals(_OpenDocumentWithGlobalDocIdCommand, value))
                {
                    return;
                }
                _OpenDocumentWithGlobalDocIdCommand = value;
                OnPropertyChanged(nameof(OpenDocumentWithGlobalDocIdCommand));
            }
        }

        private ICommand _StartProcessCommand;
        private ICommand StartProcessCommand
        {
            get => _StartProcessCommand;
            set
            {
                if (Equals(_StartProcessCommand, value))
                {
                    return;
                }
                _StartProcessCommand = value;
                OnPropertyChanged(nameof(StartProcessCommand));
            }
        }

        private ICommand _InvokeScriptCommand;
        private ICommand InvokeScriptCommand
        {
            get => _InvokeScriptCommand;
            set
            {
                if (Equals(_InvokeScriptCommand, value))
                {
                    return;
                }
                _InvokeScriptCommand = value;
                OnPropertyChanged(nameof(InvokeScriptCommand));
            }
        }        

        private ICommand _PermitGroundCommand;
        private ICommand PermitGroundCommand
        {
            get => _PermitGroundCommand;
            set
            {
                if (Equals(_PermitGroundCommand, value))
                {
                    return;
                }
                _PermitGroundCommand = value;
                OnPropertyChanged(nameof(PermitGroundCommand));
            }
        }

        private ICommand _ForbidGroundCommand;
        private ICommand ForbidGroundCommand
        {
            get => _ForbidGroundCommand;
            set
            {
                if (Equals(_ForbidGroundCommand, value))
                {
                    return;
                }
                _ForbidGroundCommand = value;
                OnPropertyChanged(nameof(ForbidGroundCommand));
            }
        }

        private ICommand _AddPlacardCommand;
        private ICommand AddPlacardCommand
        {
            get => _AddPlacardCommand;
            set
            {
                if (Equals(_AddPlacardCommand, value))
                {
                    return;
                }
                _AddPlacardCommand = value;
                OnPropertyChanged(nameof(AddPlacardCommand));
            }
        }

        private ICommand _AddGapPlacardCommand;
        private ICommand AddGapPlacardCommand
        {
            get => _AddGapPlacardCommand;
            set
            {
                if (Equals(_AddGapPlacardCommand, value))
                {
                    return;
                }
                _AddGapPlacardCommand = value;
                OnPropertyChanged(nameof(AddGapPlacardCommand));
            }
        }

        private ICommand _RemoveGapPlacardCommand;
        private ICommand RemoveGapPlacardCommand
        {
            get => _RemoveGapPlacardCommand;
            set
            {
                if (Equals(_RemoveGapPlacardCommand, value))
                {
                    return;
                }
                _RemoveGapPlacardCommand = value;
                OnPropertyChanged(nameof(RemoveGapPlacardCommand));
            }
        }

        private ICommand _AddGroundPlacardCommand;
        private ICommand AddGroundPlacardCommand
        {
            get => _AddGroundPlacardCommand;
            set
            {
                if (Equals(_AddGroundPlacardCommand, value))
                {
                    return;
                }
                _AddGroundPlacardCommand = value;
                OnPropertyChanged(nameof(AddGroundPlacardCommand));
            }
        }

        private ICommand _RemoveGroundPlacardCommand;
        private ICommand RemoveGroundPlacardCommand
        {
            get => _RemoveGroundPlacardCommand;
            set
            {
                if (Equals(_RemoveGroundPlacardCommand, value))
                {
                    return;
                }
                _RemoveGroundPlacardCommand = value;
                OnPropertyChanged(nameof(RemoveGroundPlacardCommand));
            }
        }

        private ICommand _RequestTopologyVoltageTraceCommand;
        private ICommand RequestTopologyVoltageTraceCommand
        {
            get => _RequestTopologyVoltageTraceCommand;
            set
            {
                if (Equals(_RequestTopologyVoltageTraceCommand, value))
                {
                    return;
                }
                _RequestTopologyVoltageTraceCommand = value;
                OnPropertyChanged(nameof(RequestTopologyVoltageTraceCommand));
            }
        }

        private ICommand _RequestTopologyGroundTraceCommand;
        private ICommand RequestTopologyGroundTraceCommand
        {
            get => _RequestTopologyGroundTraceCommand;
            set
            {
                if (Equals(_RequestTopologyGroundTraceCommand, value))
                {
                    return;
                }
                _RequestTopologyGroundTraceCommand = value;
                OnPropertyChanged(nameof(RequestTopologyGroundTraceCommand));
            }
        }

        private ICommand _UpdateTelemetryInfoCommand;
        private ICommand UpdateTelemetryInfoCommand
        {
            get => _UpdateTelemetryInfoCommand;
            set
            {
                if (Equals(_UpdateTelemetryInfoCommand, value))
                {
                    return;
                }
                _UpdateTelemetryInfoCommand = value;
                OnPropertyChanged(nameof(UpdateTelemetryInfoCommand));
            }
        }

        private ICommand _OpenPngCustomCommand;
        private ICommand OpenPngCustomCommand
        {
            get => _OpenPngCustomCommand;
            set
            {
                if (Equals(_OpenPngCustomCommand, value))
                {
                    return;
                }
                _OpenPngCustomCommand = value;
                OnPropertyChanged(nameof(OpenPngCustomCommand));
            }
        }

        private ICommand _SaveSceneToFileCommand;
        private ICommand SaveSceneToFileCommand
        {
            get => _SaveSceneToFileCommand;
            set
            {
                if (Equals(_SaveSceneToFileCommand, value))
                {
                    return;
                }
                _SaveSceneToFileCommand = value;
                OnPropertyChanged(nameof(SaveSceneToFileCommand));
            }
        }

        private ICommand _SaveSceneVisibleFragmentToFileCommand;
        private ICommand SaveSceneVisibleFragmentToFileCommand
        {
            get => _SaveSceneVisibleFragmentToFileCommand;
            set
            {
                if (Equals(_SaveSceneVisibleFragmentToFileCommand, value))
                {
                    return;
                }
                _SaveSceneVisibleFragmentToFileCommand = value;
                OnPropertyChanged(nameof(SaveSceneVisibleFragmentToFileCommand));
            }
        }

        private ICommand _UpdateContentCommand;
        private ICommand UpdateContentCommand
        {
            get => _UpdateContentCommand;
            set
            {
                if (Equals(_UpdateContentCommand, value))
                {
                    return;
                }
                _UpdateContentCommand = value;
                OnPropertyChanged(nameof(UpdateContentCommand));
            }
        }

        /// <summary>
        /// Every command wraps a handler of this class. Handlers that need the element read
        /// LastSelectedElement when they run. The document-opening, process and script handlers
        /// take their target from the command parameter instead.
        /// </summary>
        private void RegisterContextMenuCommands()
        {
            TelecontrolCommand = new RelayCommand(TelecontrolContextMenu);
            TeleregulationCommand = new RelayCommand(TeleregulationContextMenu);
            SwitchStatusManuallyCommand = new RelayCommand(SwitchStatusManuallyContextMenu);
            SetStatusBackdateManuallyCommand = new RelayCommand(SetStatusBackdateManuallyContextMenu);
            AckStatusCommand = new RelayCommand(AckStatusContextMenu);
            InputBreakerSwitchCommand = new RelayCommand(InputBreakerSwitchContextMenu);
            SetAnalogManuallyCommand = new RelayCommand(SetAnalogManuallyContextMenu);
            SetAnalogBackdateManuallyCommand = new RelayCommand(SetAnalogBackdateManuallyContextMenu);
            UpdateAnalogTechPropertiesCommand = new RelayCommand(UpdateAnalogTechPropertiesContextMenu);
            OpenAlarmsCommand = new RelayCommand(OpenAlarmsContextMenu);
            OpenChartCommand = new RelayCommand(OpenChartContextMenu);
            OpenEventsArchiveCommand = new RelayCommand(OpenEventsArchiveContextMenu);
            OpenReportCommand = new RelayCommand(OpenReportContextMenu);
            CopyNameToClipboardCommand = new RelayCommand(CopyNameToClipboardContextMenu);
            CopyTmAddrToClipboardCommand = new RelayCommand(CopyTmAddrToClipboardContextMenu);
            AddToQuickListCommand = new RelayCommand(AddToQuickListContextMenu);
            CopyGuidToClipboardCommand = new RelayCommand(CopyGuidToClipboardContextMenu);
            CopyScriptPropertyToClipboardCommand = new RelayCommand(CopyScriptPropertyToClipboardContextMenu);
            OpenPlacardsCommand = new RelayCommand(OpenPlacardsContextMenu);
            OpenBindingsCommand = new RelayCommand(OpenBindingsContextMenu);
            OpenDocumentInThisTabCommand = new RelayCommand(OpenDocumentInThisTabContextMenu);
            OpenDocumentInNewTabCommand = new RelayCommand(OpenDocumentInNewTabContextMenu);
            OpenDocumentInOverviewCommand = new RelayCommand(OpenDocumentInOverviewContextMenu);
            OpenDocumentWithGlobalDocIdCommand = new RelayCommand(OpenDocumentWithGlobalDocIdContextMenu);
            StartProcessCommand = new RelayCommand(StartProcessContextMenu);
            InvokeScriptCommand = new RelayCommand(InvokeScriptContextMenu);
            PermitGroundCommand = new RelayCommand(PermitGroundContextMenu);
            ForbidGroundCommand = new RelayCommand(ForbidGroundContextMenu);
            AddPlacardCommand = new RelayCommand(AddPlacardContextMenu);
            AddGapPlacardCommand = new RelayCommand(AddGapPlacardContextMenu);
            RemoveGapPlacardCommand = new RelayCommand(RemoveGapPlacardContextMenu);
            AddGroundPlacardCommand = new RelayCommand(AddGroundPlacardContextMenu);
            RemoveGroundPlacardCommand = new RelayCommand(RemoveGroundPlacardContextMenu);
            RequestTopologyVoltageTraceCommand = new RelayCommand(RequestTopologyVoltageTraceContextMenu);
            RequestTopologyGroundTraceCommand = new RelayCommand(RequestTopologyGroundTraceContextMenu);
            UpdateTelemetryInfoCommand = new RelayCommand(UpdateTelemetryInfoContextMenu);
            // The last four commands ignore their parameter and call operations that act on the
            // whole scheme.
            OpenPngCustomCommand = new RelayCommand(_ => OpenScenePngFileCustomCommand());
            SaveSceneToFileCommand = new RelayCommand(_ => SaveSceneToFile());
            SaveSceneVisibleFragmentToFileCommand = new RelayCommand(_ => SaveSceneVisibleFragmentToFile());
            UpdateContentCommand = new RelayCommand(_ => UpdateContent());
        }

        /// <summary>
        /// The async void wrapper is needed because RelayCommand takes a synchronous action.
        /// Exceptions from the refresh are not observed by the command.
        /// </summary>
        private async void UpdateTelemetryInfoContextMenu(object a) => await UpdateTelemetryInfo();

        #endregion

        #region ToolBox Context Menu

        /// <summary>
        /// Called at the end of each successful load. The menu is cleared first, so a reload does
        /// not duplicate the items.
        /// </summary>
        private void BuildExtraContextMenu()
        {
            ExtraContextMenu.Clear();

            // Overview documents get no tool menu at all.
            if (IsOverview)
            {
                return;
            }

            #region Update Telemetry Info

            // The glyph argument is stored as BelbenoGlyph on the item.
            AddExtraContextMenuItem("Обновить номенклатуру ТС и ТИ", UpdateTelemetryInfoCommand, glyph: 'G');            

            #endregion

            // Each toggle starts unchecked and forwards every change straight to the matching
            // scene setter, followed by a repaint.
            AddExtraContextMenuToggleItem("Выделять К.А. с несоответствием норм. режиму", ToggleHighlightAbnormalStatuses);

            AddExtraContextMenuToggleItem("Выделять К.А. (кроме ЗН) с нормально откл. состоянием", ToggleHighlightNormalOffForNonGroundingStatuses);

            AddExtraContextMenuToggleItem("Выводить диагностику производительности", ToggleOutputDebugInformation);

            AddExtraContextMenuSeparator();

            // The custom PNG command appears only when both its command text and its title are
            // configured.
            if (!string.IsNullOrEmpty(_openPngCustomCommandText) && !string.IsNullOrEmpty(_openPngCustomCommandTitle))
            {
                AddExtraContextMenuItem(_openPngCustomCommandTitle, OpenPngCustomCommand);
            }

            // Whole-scheme save chooses between a single image and tiled export by scene size. The
            // next item saves only what is on screen.
            AddExtraContextMenuItem("Сохранить схему в файл", SaveSceneToFileCommand, glyph: 'I');

            AddExtraContextMenuItem("Сохранить видимый фрагмент схемы в файл", SaveSceneVisibleFragmentToFileCommand, glyph: 'I');
        }

        #endregion

        #region Events

        /// <summary>
        /// Overridden with an empty body, so content locking does nothing for this document.
        /// </summary>
        protected override void OnContentLocked() {}

        /// <summary>
        /// Widgets and side screens are activated only for regular documents. An overview returns
        /// right after the base activation.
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
        /// Deactivation always reaches the side and widgets screens, whether or not this is an
        /// overview, and the base class is deactivated last.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            SideScreen.Deactivate(close);
            WidgetsScreen.Deactivate(close);
            base.OnDeactivate(close);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The view is optional. A view of another type leaves _view null, and the canvas calls
            // guard on it.
            _view = view as ISchemeDocumentView;
            _view?.RegisterTouchEventHandlers(CanvasPinchStarted, CanvasPinchFinished, CanvasTapAndHold);
            // The pixel-scaling mode of the canvas follows the infrastructure setting.
            _view?.SetIgnorePixelScaling(_infr.IsCanvasIgnorePixelScaling);
        }

        /// <summary>
        /// Runs on each polling activation. isFirst marks the first one, which also applies the
        /// focus targets and attaches the reconnect handler that recreates named sets.
        /// </summary>
        protected override void OnPollingActivated(bool isFirst)
        {
            StartUpdateServices();
            // The blink handler is attached only for a blinking unacked style.
            // OnPollingDeactivated tests the same condition before detaching it.
            if (SchemeSettings.SchemeUnackedStyle.IsBlinking())
            {
                _appTimers.BlinkEvent.AddHandler(UnackedBlink);
            }
            // The trace handler is detached while polling is off, so the current traces are
            // applied again on every activation.
            HighlightTopologyTrace();
            InvalidateCanvas();
            // Focus targets from the opening context are applied once, on the first activation
            // only, and then cleared so later reactivations do not jump the view back.
            if (isFirst)
            {
                TryFocusOnTmAddr(_tmAddrToHighlight);
                TryFocusOnElement(_elementToHighlight);
                TryFocusOnElement(_elementNameToHighlight);                
                _tmAddrToHighlight = null;
                _elementToHighlight = Guid.Empty;
                _elementNameToHighlight = string.Empty;

                // The reconnect handler that recreates named sets is tied to the first activation
                // and removed on the last. Server-side sets are assumed lost on reconnect, so they
                // are recreated rather than only polled.
                _serverService.IsConnectedChanged.AddHandler(CreateTelemetrySetsOnServerReconnect);
            }     
        }

        private void StartUpdateServices()
        {
            // In retro mode live polling must not overwrite historical values.
            // OnIsRetroModeChanged starts the services again when retro mode is left.
            if (IsRetroMode)
            {
                return; // Backward update process will be started manually in OnIsRetroModeChanged
            }
            // Fresh service instances are made for every session, so a stopped instance is never
            // restarted. StartAsync is not awaited.
            _mainUpdateService = new MainUpdateService(this);
            _mainUpdateService.StartAsync();
            _extraUpdateService = new ExtraUpdateService(this);
            _extraUpdateService.StartAsync();

            // Every subscription here is mirrored in StopUpdateServices. Adding one without its
            // removal would leave the handler attached after polling is deactivated.
            _mqService.SubscribeToTopologyChange(HandleAllTopologyChanged, HandleSomeTopologyChanged);
            _mqService.SubscribeToPlacardsChange(HandlePlacardsChanged);
            // This handler runs both update cycles when the server reconnects, and it is attached
            // only while the services are running.
            _serverService.IsConnectedChanged.AddHandler(UpdateDataOnServerReconnect);
            _infr.ModelTopologyTracesChanged.AddHandler(HighlightTopologyTrace);
            // SubscribeOnUIThread routes EventAggregatorCimEquipment messages to HandleAsync on
            // the UI thread. Focus requests from elsewhere therefore arrive only while polling is
            // on.
            _eventAggregator.SubscribeOnUIThread(this);
        }

        #region Main and Extra Updates

        /// <summary>
        /// The running main loop of the current session, replaced on each start.
        /// </summary>
        private MainUpdateService _mainUpdateService;
        private int _mainUpdateInterval;
        /// <summary>
        /// Delay in milliseconds between main passes. The main loop reads it again on every pass.
        /// </summary>
        public int MainUpdateInterval
        {
            get => _mainUpdateInterval;
            set
            {
                if (_mainUpdateInterval == value)
                {
                    return;
                }
                _mainUpdateInterval = value;
                OnPropertyChanged(nameof(MainUpdateInterval));
            }
        }

        /// <summary>
        /// Background loop that calls MainUpdate until it is stopped. One instance serves one
        /// polling session.
        /// </summary>
        private class MainUpdateService : BackgroundService
        {
            private readonly CimSchemeDocumentViewModel _owner;

            public MainUpdateService(CimSchemeDocumentViewModel owner)
            {
                _owner = owner;
            }

            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                // Cancellation is checked between passes. The Task.Delay with the token is what
                // ends the loop promptly when StopAsync is called.
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        await _owner.MainUpdate();
                    }
                    catch (Exception ex)
                    {
                        _owner.Logger.Error(ex, "Ошибка основного циклического опроса схемы");
                    }

                    // The interval is read on every pass, so a change to MainUpdateInterval takes
                    // effect after the current wait. An exception in the update is logged and the
                    // loop keeps running.
                    await Task.Delay(_owner.MainUpdateInterval, stoppingToken);
                }
            }
        }
            
        /// <summary>
        /// The running extra loop of the current session.
        /// </summary>
        private ExtraUpdateService _extraUpdateService;

        /// <summary>
        /// Fixed at 60000 ms, so extra cycles run about once a minute, plus the time each cycle
        /// takes.
        /// </summary>
        private const int ExtraUpdateInterval = 60000;
        /// <summary>
        /// Number of extra cycles between tag property refreshes, from user settings. A value of 0
        /// or less disables the refresh.
        /// </summary>
        private readonly int _extraUpdateTelemetryInfoTicksRequired;
        /// <summary>
        /// Extra cycles counted since the last tag property refresh.
        /// </summary>
        private int _extraUpdateTelemetryInfoCurrentTick;
        /// <summary>
        /// Set by the tag change handlers and cleared by InvalidateCanvasAfterUpdateIfNeeded.
        /// </summary>
        private bool _sceneTelemetryChanged;
        /// <summary>
        /// Set by SceneTobChanged and cleared by the topology update paths, which then repaint.
        /// </summary>
        private bool _sceneTopologyChanged;

        /// <summary>
        /// Background loop that calls ExtraUpdate until it is stopped. Failures are logged and the
        /// loop continues.
        /// </summary>
        private class ExtraUpdateService : BackgroundService
        {
            private readonly CimSchemeDocumentViewModel _owner;

            public ExtraUpdateService(CimSchemeDocumentViewModel owner)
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

                    // Unlike the main loop, the wait here is the fixed ExtraUpdateInterval.
                    await Task.Delay(ExtraUpdateInterval, stoppingToken);
                }
            }
        }

        /// <summary>
        /// Canvas invalidation comes last because both the telemetry handlers and the scripts only
        /// raise flags. InvalidateCanvasAfterUpdateIfNeeded then repaints at most once per cycle.
        /// </summary>
        private async Task MainUpdate()
        {
            await UpdateTelemetry();
            InvokeScriptUpdate();
            InvalidateCanvasAfterUpdateIfNeeded();
        }

        /// <summary>
        /// Runs on the extra loop and on reconnect. Topology and placards are fetched concurrently.
        /// If either throws, WhenAll rethrows after both finish, and the tick counter is not
        /// advanced in that cycle.
        /// </summary>
        private async Task ExtraUpdate()
        {
            await Task.WhenAll(UpdateModelTopology(), UpdatePlacardsAndPermittedGrounds());
            // A tick count of 0 or less disables the periodic telemetry-info refresh. Otherwise it
            // runs every N extra cycles of 60 s. For example, a setting of 5 refreshes about every
            // 5 minutes.
            if (_extraUpdateTelemetryInfoTicksRequired > 0)
            {
                _extraUpdateTelemetryInfoCurrentTick++;
                if (_extraUpdateTelemetryInfoCurrentTick >= _extraUpdateTelemetryInfoTicksRequired)
                {
                    await UpdateTelemetryInfo();
                    // The counter is reset only after a successful refresh. If UpdateTelemetryInfo
                    // throws, the next extra cycle retries immediately because the count is still
                    // at or above the limit.
                    _extraUpdateTelemetryInfoCurrentTick = 0;
                }
            }
        }

        #endregion

        /// <summary>
        /// Stops both loops and removes every handler that StartUpdateServices attached. Called on
        /// polling deactivation and on entering retro mode.
        /// </summary>
        private void StopUpdateServices()
        {
            // StopAsync is not awaited, so a pass already in progress may still complete after
            // this method returns.
            _mainUpdateService.StopAsync();
            _extraUpdateService.StopAsync();            
            _mqService.UnsubscribeFromTopologyChange(HandleAllTopologyChanged, HandleSomeTopologyChanged);
            _mqService.UnsubscribeFromPlacardsChange(HandlePlacardsChanged);
            _serverService.IsConnectedChanged.RemoveHandler(UpdateDataOnServerReconnect);
            _infr.ModelTopologyTracesChanged.RemoveHandler(HighlightTopologyTrace);
            _eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Each reconnect builds new random set names and overwrites the stored ones, so later
        /// polls read from the recreated sets.
        /// </summary>
        private async void CreateTelemetrySetsOnServerReconnect(bool isServerConnected)
        {
            if (isServerConnected)
            {
                await CreateTelemetrySets(_scene);
            }
        }

        /// <summary>
        /// On reconnect, both cycles run once immediately instead of waiting for their next timer
        /// tick.
        /// </summary>
        private async void UpdateDataOnServerReconnect(bool isServerConnected)
        {
            if (isServerConnected)
            {
                // The two cycles run one after the other rather than concurrently. An exception in
                // MainUpdate skips ExtraUpdate for this reconnect.
                await MainUpdate();
                await ExtraUpdate();
            }
        }        

        /// <summary>
        /// Runs on each polling deactivation. isLast marks the final one.
        /// </summary>
        protected override void OnPollingDeactivated(bool isLast)
        {
            StopUpdateServices();
            if (SchemeSettings.SchemeUnackedStyle.IsBlinking())
            {
                _appTimers.BlinkEvent.RemoveHandler(UnackedBlink);
            }
            // Named sets are deleted only on the last deactivation, so temporarily deactivating
            // the tab keeps the server-side sets alive for resumption.
            if (isLast)
            {
                DeleteTelemetrySets();

                _serverService.IsConnectedChanged.RemoveHandler(CreateTelemetrySetsOnServerReconnect);
            }
            // An open tooltip is closed so that it does not remain over an inactive document.
            CloseCanvasToolTip();
        }

        private void InvalidateCanvas()
        {
            // Repaints are skipped when no view is attached or the document is inactive. The call
            // is marshalled to the UI thread because the update services run off it.
            if (_view == null || !IsActive)
            {
                return;
            }
            Execute.OnUIThread(() => _view.InvalidateCanvas());
        }

        /// <summary>
        /// Widgets are placed through DocumentOffset and DocumentScale, so every change of X, Y or
        /// Scale also refreshes their appearance.
        /// </summary>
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
        /// The scene is told the new scale before the repaint is requested.
        /// </summary>
        public void OnScaleChanged()
        {
            _scene?.NotifyOfSchemeScaleChanged(Scale);
            InvalidateCanvas();
            UpdateWidgetsAppearance();
        }

        /// <summary>
        /// The scene highlight follows the selection, including a change to null.
        /// </summary>
        public void OnLastSelectedElementChanged()
        {
            _scene?.SetElementToHighlight(LastSelectedElement);
            InvalidateCanvas();
        }

        #endregion

        #region Body

        /// <summary>
        /// Sizes the overview dialog. With no scene loaded, the default overview size is used.
        /// </summary>
        public override void ApplyNormalDialogSize()
        {
            if (_scene == null)
            {
                SetDefaultOverviewSize();
                return;
            }
            // The overview dialog is capped to the default overview size, but a smaller scene
            // shrinks it to the scene size.
            Width = Math.Min(_scene.SizeX, CoreVars.OverviewDefaultWidth);
            Height = Math.Min(_scene.SizeY, CoreVars.OverviewDefaultHeight);
        }

        public override void AfterApplyNormalDialogSize()
        {
            // FitToWindow needs the canvas size of the resized dialog, so it runs on the UI thread
            // after the layout is invalidated. Painting in overview waits for
            // _isDialogWindowReady.
            Execute.OnUIThread(() =>
            {
                _view.InvalidateUserControl();
                FitToWindow();
                _isDialogWindowReady = true;
            });
        }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // The container is hidden and the error message cleared before loading, so a failed
            // load shows only the error and never a half-built scene. Any exception in the load
            // becomes a false result instead of propagating.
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
                // IsBusy is cleared here only on failure; on success HandleCanChangeDocIdAsync
                // clears it itself. IsContainerVisible stays false, so only the error is shown.
                IsBusy = false;
                LoadErrorMessage = "Ошибка:" + Environment.NewLine + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Performs the whole load. Any step may throw, and CanChangeDocIdAsync turns any exception
        /// into a false result with its message shown.
        /// </summary>
        private async Task HandleCanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // The drawing library status is checked first so a missing, wrong or mismatched native
            // library is reported before any database work.
            switch (GraphicsUtil.GetApiStatus())
            {
                case GraphicsUtil.ApiStatus.DllNotFound:
                    throw new Exception("Не загружена библиотека отрисовки схемы");
                case GraphicsUtil.ApiStatus.EntryPointNotFound:
                    throw new Exception("Некорректная библиотека отрисовки схемы");
                case GraphicsUtil.ApiStatus.BadImageFormat:
                    throw new Exception("Некорректная разрядность библиотеки отрисовки схемы");
            }

            // Only Guid-typed keys are accepted. The null-conditional means a null key is rejected
            // by the same check.
            if (newId?.Type != VarKeyType.Guid)
            {
                throw new Exception("Некорректный идентификатор документа");
            }
            // DocumentId is set before the fetches and is not restored if a later step throws.
            DocumentId = newId.GuidValue;

            // The DTO, styles and custom element library are awaited one after another.
            var dto = await DocumentHelper.Create(DocType).GetDto<DocumentCimSchemeDto>(DocumentId);
            var cimStyles = await _infr.DbService.GetCimStyles();
            var customElementsLibrary = await _infr.DbService.GetCimCustomElementsLibrary();

            // The group id is set before any menu is built, because the rights checks in the menus
            // pass it.
            DocGroupId = dto.GroupId;

            // Any context other than CimSchemeContext, including null, clears the focus targets,
            // so a target from an earlier load is never reused.
            switch (documentContext)
            {
                case CimSchemeContext context:
                    _tmAddrToHighlight = context.TmAddrToHighlight;
                    _elementToHighlight = context.ElementToHighlight;
                    _elementNameToHighlight = context.ElementNameToHighlight;
                    break;
                default:
                    _tmAddrToHighlight = null;
                    _elementToHighlight = Guid.Empty;
                    _elementNameToHighlight = string.Empty;
                    break;
            }

            // The new scene is built in a local and assigned to _scene only once it is fully
            // populated. Paint and polling code that reads _scene therefore never sees a partial
            // scene, and a failed reload keeps the previous scene.
            Scene scene;
            try
            {
                scene = new Scene(DocumentId, dto.Content, cimStyles, customElementsLibrary, SchemeSettings, Logger);
            }
            catch (CimSchemeParserException ex)
            { 
                // Only parser errors are rewrapped with this prefix. Other exceptions reach
                // CanChangeDocIdAsync unchanged.
                throw new Exception("Ошибка загрузки схемы:" + ex.Message);
            }

            // Side panels are set up before the data loads.
            InitializeSideScreens();            
            await ReloadWidgets();
            // The scene is marked as being in the model before the data loads below.
            scene.IsInModel = true;

            BusyContent = "Загружается номенклатура данных...";
            // When deferred loading is enabled this step is skipped and
            // StartDeferredTelemetryInfoUpdate runs after the view is shown.
            await UpdateBindingsAndTelemetryInfo(scene);
            await UpdateModelInfo(scene);
            await UpdateSchemeCustomizations(scene);
            // Customizations are applied after all of them are added, so the order of
            // AddCustomization calls does not matter.
            scene.UpdateElementsWithCustomizations();

            BusyContent = "Загружаются текущие данные...";
            // Named sets must exist before the first UpdateTelemetry call, because that call reads
            // values through the set names.
            await CreateTelemetrySets(scene);
            // Telemetry, topology and placards for the new scene are fetched concurrently.
            await Task.WhenAll(
                UpdateTelemetry(scene),
                UpdateModelTopology(scene),
                UpdatePlacards(scene)
            );
            // These element refreshes run after all three data fetches have finished, so elements
            // see the loaded topology, script outputs and analog values together.
            scene.UpdateElementsWithTopology();
            scene.InvokeScriptsUpdate();
            scene.UpdateElementsWithTmAnalogsAndAccums();

            InitializeScriptEngine(scene);            
            // Navigator size depends only on the scene dimensions and the configured limits.
            UpdateNavigatorSizeBasedOnScene(scene);

            // This assignment happens before ResetViewCoordsAtStartup, because FitTo and
            // MoveToCenter read _scene and return or fail while it is null.
            _scene = scene;
            ResetViewCoordsAtStartup();

            // The content-loaded event is raised on the UI thread after _scene and the view
            // coordinates are set.
            ContentLoadedEvent.RaiseOnUIThread();

            // Change handlers are attached after the initial load, so the bulk initial values do
            // not set the change flags.
            _scene.TmStatusChanged.AddHandler(SceneTmStatusChanged);
            _scene.TmAnalogChanged.AddHandler(SceneTmAnalogChanged);
            _scene.TmAccumChanged.AddHandler(SceneTmAccumChanged);
            _scene.TobChanged.AddHandler(SceneTobChanged);            
            // The tab title changes only at the end of a successful load.
            DocumentName = dto.Name;
            DisplayName = DocumentName;
            // The binding mode buttons read _scene.Level and push the mode into _scene, so they
            // are prepared after the assignment.
            PrepareBindingsModesButtons();
            BuildExtraContextMenu();
            // These properties read _scene, so their notifications are raised once it is set.
            NotifyOfPropertyChange(() => IsScriptLogViewerAvailable);
            NotifyOfPropertyChange(() => HasTelemetry);
            NotifyOfPropertyChange(() => IsAckEnabled);
            IsBusy = false;
            IsContainerVisible = true;

            // The deferred load runs after the scene is visible. IsTelemetryInfoLoading blocks a
            // second concurrent run.
            if (_deferTelemetryInfoUpdate)
            {
                StartDeferredTelemetryInfoUpdate(scene);
            }
        }

        #endregion

        #region Binding Modes

        /// <summary>
        /// For example, with Measurement checked, clicking DamageLocation checks it, unchecks
        /// Measurement and selects DamageLocation. Clicking DamageLocation again unchecks it,
        /// touches no other mode and selects null, which the scene sees as None.
        /// </summary>
        public void OnClickBindingMode(CimSchemeBindingMode mode)
        {
            if (mode is null)
            {
                return;
            }
            // Clicking the checked mode unchecks it, and any other checked mode is cleared. The
            // mode is applied when it was just checked; unchecking it clears the selection.
            mode.IsChecked = !mode.IsChecked;
            if (SelectedBindingMode is object && !SelectedBindingMode.Equals(mode))
            {
                SelectedBindingMode.IsChecked = false;
            }
            SetBindingMode(mode.IsChecked ? mode : null);
        }

        /// <summary>
        /// The single place that sets the selection and pushes the mode to the scene. It
        /// dereferences _scene, so callers need a published scene.
        /// </summary>
        private void SetBindingMode(CimSchemeBindingMode mode)
        {
            SelectedBindingMode = mode;
            // A null mode maps to None, which is the state used for overview documents and level-0
            // scenes.
            _scene.BindingsMode = mode?.Id ?? CimSchemeBindingsMode.None;
            InvalidateCanvas();
        }

        private void PrepareBindingsModesButtons()
        {
            BindingModes.Clear();
            SelectedBindingMode = null;
            if (IsOverview)
            {
                return;
            }
            // Binding modes exist only for scenes above level 0. Substation scenes add two more,
            // and the first mode, Measurement, starts selected.
            if (_scene.Level > 0)
            {
                BindingModes.AddRange(new[]
                {
                    new CimSchemeBindingMode(CimSchemeBindingsMode.Measurement) { IsChecked = true },
                    new CimSchemeBindingMode(CimSchemeBindingsMode.DamageLocation),
                    new CimSchemeBindingMode(CimSchemeBindingsMode.TechParam),
                });
                if (_scene.Level == CimSchemeLevel.Substation)
                {
                    BindingModes.AddRange(new[]
                    {
                        new CimSchemeBindingMode(CimSchemeBindingsMode.RelayProtection),
                        new CimSchemeBindingMode(CimSchemeBindingsMode.Regime),
                    });
                }
                // Selecting the first button keeps SelectedBindingMode in step with its initial
                // IsChecked state.
                SetBindingMode(BindingModes[0]);
                return;
            }
            // Level-0 scenes get no buttons, and the scene mode is None.
            SetBindingMode(null);
        }

        #endregion

        #region SchemeSettings and other Settings

        private SchemeSettings _schemeSettings;
        /// <summary>
        /// Scheme display settings read in the constructor. The zoom limits, startup location,
        /// unacked blink and the backdate menu items all consult them.
        /// </summary>
        public SchemeSettings SchemeSettings
        {
            get => _schemeSettings;
            set
            {
                if (Equals(_schemeSettings, value))
                {
                    return;
                }
                _schemeSettings = value;
                OnPropertyChanged(nameof(SchemeSettings));
            }
        }

        /// <summary>
        /// The custom PNG command is the program started with the exported file, and its title
        /// labels the tool menu item.
        /// </summary>
        private readonly string _openPngCustomCommandText;
        private readonly string _openPngCustomCommandTitle;
        /// <summary>
        /// When set, tag properties load after the scheme is shown instead of during the load.
        /// </summary>
        private readonly bool _deferTelemetryInfoUpdate;

        #endregion

        #region Scene Telemetry Data

        /// <summary>
        /// Reads false until a scene is loaded.
        /// </summary>
        public bool HasTelemetry => _scene?.HasTelemetry ?? false;

        #region Telemetry Loading

        /// <summary>
        /// Load-time property refresh, skipped when deferred loading is on.
        /// </summary>
        private async Task UpdateBindingsAndTelemetryInfo(Scene scene)
        {
            if (_deferTelemetryInfoUpdate)
            {
                return;
            }
            await UpdateTelemetryInfo(scene);
        }

        /// <summary>
        /// Refreshes properties and class data for every indexed status, analog and accumulator
        /// with three concurrent calls. A scene without telemetry returns at once, and the duration
        /// is logged at Verbose level.
        /// </summary>
        private async Task UpdateTelemetryInfo(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            Logger.Verbose("Update telemetry info");
            using (Logger.OperationAt(Serilog.Events.LogEventLevel.Verbose).Time("TELEMETRY INFO UPDATED"))
            {
                // If any of the three calls throws, the awaited WhenAll rethrows after all three
                // have finished.
                await Task.WhenAll(
                    _api.UpdateStatusesPropertiesAndClassData(scene.IndexedTmStatuses),
                    _api.UpdateAnalogsPropertiesAndClassData(scene.IndexedTmAnalogs),
                    _api.UpdateAccumsPropertiesAndClassData(scene.IndexedTmAccums));
            }
        }

        /// <summary>
        /// Public entry for the tool menu command, the periodic extra refresh and the analog
        /// service callback. It does nothing before a scene is loaded.
        /// </summary>
        public async Task UpdateTelemetryInfo()
        {
            if (_scene == null)
            {
                return;
            }
            await UpdateTelemetryInfo(_scene);
        }

        private bool _isTelemetryInfoLoading;
        /// <summary>
        /// True while a deferred property load runs, and it guards against a second concurrent
        /// deferred load.
        /// </summary>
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
                OnPropertyChanged(nameof(IsTelemetryInfoLoading));
            }
        }

        private async void StartDeferredTelemetryInfoUpdate(Scene scene)
        {
            // A re-entry while a load is running is ignored, not queued. A failure is logged and
            // shown as a toast, and the canvas is repainted in every case so element text reflects
            // whatever was loaded.
            if (IsTelemetryInfoLoading || !scene.HasTelemetry)
            {
                return;
            }

            // The flag is raised before the first await, so a second call arriving during the load
            // sees it and returns.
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

        /// <summary>
        /// Every customization from the database is mapped and added to the scene. Applying them to
        /// the elements is a separate later step.
        /// </summary>
        private async Task UpdateSchemeCustomizations(Scene scene)
        {
            (await _infr.DbService.GetSchemeCustomizations())
                .ForEach(dto => scene.AddCustomization(dto.MapToEntity()));
        }

        #endregion

        #region Telemetry Sets

        /// <summary>
        /// An empty name means no set of that kind exists. CreateTelemetrySets fills the names, and
        /// DeleteTelemetrySets empties them again.
        /// </summary>
        private string _tmStatusesNamedSet = string.Empty;
        private string _tmAnalogsNamedSet = string.Empty;
        private string _tmAccumsNamedSet = string.Empty;

        private async Task CreateTelemetrySets(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            // Named sets are keyed by user id plus a random suffix, so several open schemes or
            // clients do not share one server-side set. The _s/_a/_c suffixes separate the three
            // tag types.
            var randomIdPart = $"{_userService.GetUserId()}_{StringUtil.GenerateRandomString(8)}";
            // A set is created only for a non-empty kind. The update methods test the same counts,
            // so they never query a set name that is still empty.
            if (scene.IndexedTmStatuses.Count > 0)
            {
                _tmStatusesNamedSet = $"{randomIdPart}_s";
                // For example, a user id of 7 with the suffix abcdefgh gives the status set name
                // 7_abcdefgh_s.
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

        /// <summary>
        /// Sets are deleted one after another. Each name is cleared only after its delete returns,
        /// so if a call throws, that set and the ones after it keep their names.
        /// </summary>
        private async Task DeleteTelemetrySets()
        {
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

        #endregion

        #region Loading and updating telemetry

        /// <summary>
        /// Reads the full current value of every tag through the named sets. Called when leaving
        /// retro mode, and its duration is logged at Debug level rather than Verbose.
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
                    // "All values" is used when returning from retro mode so that every tag is
                    // overwritten with the current value, not only those changed since the last
                    // poll. A null reply is treated as no records.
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
        
        private async Task UpdateTelemetry(Scene scene)
        {
            if (!scene.HasTelemetry)
            {
                return;
            }
            Logger.Verbose("Update telemetry");
            // Each kind is polled only when the scene has tags of that kind, which matches the
            // sets that CreateTelemetrySets made.
            using (Logger.OperationAt(Serilog.Events.LogEventLevel.Verbose).Time("TELEMETRY UPDATED"))
            {
                if (scene.IndexedTmStatuses.Count > 0)
                {
                    // The periodic poll asks only for values changed since the previous request on
                    // this named set, so the set must already exist (see CreateTelemetrySets).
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

        private void InvalidateCanvasAfterUpdateIfNeeded()
        {
            // Both flags are cleared before the repaint, so changes raised during the repaint are
            // picked up by the next cycle rather than lost.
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

        private void SceneTmStatusChanged(TmStatus tmStatus)
        {
            // Handlers only set a flag, and the repaint is deferred to the end of the main update
            // so that many changed tags cause one invalidation.
            _sceneTelemetryChanged = true;
        }

        /// <summary>
        /// Analog elements linked to the tag rebuild their text at once, while the repaint waits
        /// for the end of the pass. A Reference that is not a List&lt;Element&gt; leaves only the
        /// flag set.
        /// </summary>
        private void SceneTmAnalogChanged(TmAnalog tmAnalog)
        {
            _sceneTelemetryChanged = true;
            (tmAnalog.Reference as List<Element>)?.ForEach(element =>
            {
                if (element is IAnalogElement analogElement)
                {
                    analogElement.UpdateText();
                }
            });
        }

        /// <summary>
        /// Accumulators use the same path as analogs: linked analog elements rebuild their text,
        /// and the repaint waits for the end of the pass.
        /// </summary>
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

        private void SceneTobChanged(Tob tob)
        {
            _sceneTopologyChanged = true;
            // Only elements that implement the topology interface recompute their look. Any other
            // referenced object just marks the scene as topology-changed.
            if (tob.Reference is Element element && element is IDependableOnTopologyElement topologyElement)
            {
                topologyElement.UpdateTopology();
            }
        }

        /// <summary>
        /// Forwards the shared blink phase to IsUnackedBlinkPhaseOn, which the view binds to, as
        /// long as the unacked style blinks.
        /// </summary>
        private void UnackedBlink(bool isPhaseOn)
        {
            if (!SchemeSettings.SchemeUnackedStyle.IsBlinking())
            {
                return;
            }
            IsUnackedBlinkPhaseOn = isPhaseOn;
        }

        #endregion

        #endregion

        #region Scene Topology Data

        private async Task UpdateModelInfo(Scene scene)
        {
        }

        private async Task UpdateModelTopology(Scene scene)
        {
        }

        /// <summary>
        /// After the topology refresh, a raised flag is cleared and triggers one repaint, so an
        /// unchanged topology costs no repaint.
        /// </summary>
        private async Task UpdateModelTopology()
        {
            await UpdateModelTopology(_scene);
            if (_sceneTopologyChanged)
            {
                _sceneTopologyChanged = false;
                Logger.Debug("Topology changes found");
                InvalidateCanvas();
            }
        }

        /// <summary>
        /// A full-topology notification starts the same refresh the extra loop runs, without
        /// waiting for it to finish.
        /// </summary>
        private void HandleAllTopologyChanged()
        {
            UpdateModelTopology();
        }

        /// <summary>
        /// Partial notifications update only the listed elements. If a change handler set the
        /// topology flag during that update, the repaint happens now instead of at the next extra
        /// cycle.
        /// </summary>
        private void HandleSomeTopologyChanged(Dictionary<Guid, CimTopologyStatus> changedElements)
        {
            _scene.UpdateChangedElementsTopology(changedElements);
            if (_sceneTopologyChanged)
            {
                _sceneTopologyChanged = false;
                Logger.Debug("Topology changes found");
                InvalidateCanvas();
            }
        }

        /// <summary>
        /// A placard change notification starts the placard and ground refresh without waiting for
        /// it to finish.
        /// </summary>
        private void HandlePlacardsChanged()
        {
            UpdatePlacardsAndPermittedGrounds();
        }

        /// <summary>
        /// Placards are refreshed before permitted grounds, and the canvas is repainted every time,
        /// whether or not anything changed.
        /// </summary>
        private async Task UpdatePlacardsAndPermittedGrounds()
        {
            await UpdatePlacards(_scene);
            await UpdatePermittedGrounds(_scene);
            Logger.Verbose("Placards update");
            InvalidateCanvas();
        }

        private async Task UpdatePlacards(Scene scene)
        {
            
        }

        /// <summary>
        /// Ground refresh without the placard step, with a Debug log and a repaint.
        /// </summary>
        private async Task UpdatePermittedGrounds()
        {
            await UpdatePermittedGrounds(_scene);
            Logger.Debug("Permitted grounds update");
            InvalidateCanvas();
        }

        private async Task UpdatePermittedGrounds(Scene scene)
        {
        }

        #endregion

        #region Ctx menues

        /// <summary>
        /// Overview and retro modes are read-only, so mouse actions are disabled in both.
        /// </summary>
        public bool AreMouseActionsDisabled => IsOverview || IsRetroMode;

        /// <summary>
        /// Ack is offered only when the scene has telemetry and the user may acknowledge.
        /// </summary>
        public bool IsAckEnabled
        {
            get
            {
                return HasTelemetry && _userService.CanAck();
            }
        }


        #region ToolBox Zoom Menu

        private bool _isZoomMenuVisible;
        /// <summary>
        /// Visibility of the zoom menu. ToggleZoomMenu flips it and CloseExtra hides it.
        /// </summary>
        public bool IsZoomMenuVisible
        {
            get => _isZoomMenuVisible;
            set
            {
                if (_isZoomMenuVisible == value)
                {
                    return;
                }
                _isZoomMenuVisible = value;
                OnPropertyChanged(nameof(IsZoomMenuVisible));
            }
        }

        /// <summary>
        /// Closing the menu goes through ClearContextMenu, which also drops the selection.
        /// </summary>
        private void CloseCanvasContextMenu() => ClearContextMenu();

        #region Common Context Menus

        /// <summary>
        /// Builds the menu for the element under the last right click or tap. Read-only modes get
        /// no menu.
        /// </summary>
        private void OpenCanvasContextMenu()
        {
            CloseCanvasToolTip();
            if (AreMouseActionsDisabled)
            {
                return;
            }
            BuildContextMenuForElement(LastSelectedElement);
        }

        /// <summary>
        /// The menu is cleared first, so a null element leaves it empty and returns false.
        /// </summary>
        private bool BuildContextMenuForElement(Element element)
        {
            ContextMenu.Clear();
            if (element == null)
            {
                return false;
            }

            // The menu follows the same tag priority as a left click: status, analog, accumulator,
            // or else a plain element.
            if (element.HasMainTmStatus)
            {
                BuildContextMenuForElementWithTmStatus(element);
            }
            else if (element.HasMainTmAnalog)
            {
                BuildContextMenuForElementWithTmAnalog(element);
            }            
            else if (element.HasMainTmAccum)
            {
                BuildContextMenuForElementWithTmAccum(element);
            }
            else
            {
                BuildContextMenuForSimpleElement(element);
            }
            return true;
        }

        private void BuildContextMenuForElementWithTmStatus(Element element)
        {
            // Menu items stay visible when not permitted and are only disabled. Rights are checked
            // against the document group.
            AddContextMenuItem("Телеуправление", TelecontrolCommand, element.MainTmStatus.HasTelecontrol && _userService.CanTelecontrol(DocGroupId), 'q');
            AddContextMenuItem("Переключить вручную", SwitchStatusManuallyCommand, _userService.CanSwitchStatusManually(DocGroupId), 'r');
            // The backdated manual set is shown only when the scheme settings allow it, and it
            // uses the same right as a manual switch.
            if (SchemeSettings.IsSetTmTagBackdateVisible)
            {
                AddContextMenuItem("Установить вручную с указанием даты", SetStatusBackdateManuallyCommand, _userService.CanSwitchStatusManually(DocGroupId), 'r');
            }
            // The ack right is not checked against the document group, unlike the control items
            // above.
            AddContextMenuItem("Квитировать", AckStatusCommand, element.MainTmStatus.IsUnacked && _userService.CanAck(), 'i');
            AddContextMenuSeparator();
            AddContextMenuItem("Архив событий", OpenEventsArchiveCommand, glyph: 'R');
            AddContextMenuItem("График", OpenChartCommand, glyph: 'P');
            AddContextMenuItem("Отчет", OpenReportCommand, glyph: 's');
            AddContextMenuSeparator();
            AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, glyph: 'Q');
            AddContextMenuItem("Копировать ТМ-адрес в буфер обмена", CopyTmAddrToClipboardCommand, glyph: 'Q');
            AddContextMenuItem("Добавить ТМ-адрес в быстрый список", AddToQuickListCommand, glyph: 'р');
            AddContextMenuSeparator();
            AddContextMenuBindings(element);
        }

        /// <summary>
        /// Analog menu: regulation needs both the tag's teleregulation ability and the group right,
        /// and manual change is gated by its own group right.
        /// </summary>
        private void BuildContextMenuForElementWithTmAnalog(Element element)
        {
            AddContextMenuItem("Регулирование", TeleregulationCommand, element.MainTmAnalog.HasTeleregulation && _userService.CanTeleregulate(DocGroupId), 'p');
            AddContextMenuItem("Изменить вручную", SetAnalogManuallyCommand, _userService.CanSetAnalogManually(DocGroupId), 'L');
            if (SchemeSettings.IsSetTmTagBackdateVisible)
            {
                AddContextMenuItem("Изменить вручную с указанием даты", SetAnalogBackdateManuallyCommand, _userService.CanSetAnalogManually(DocGroupId), 'L');
            }
            AddContextMenuSeparator();
            AddContextMenuItem("Технические параметры", UpdateAnalogTechPropertiesCommand, glyph: 'o');
            AddContextMenuItem("Уставки", OpenAlarmsCommand, glyph: 'd');
            AddContextMenuItem("Архив событий", OpenEventsArchiveCommand, glyph: 'R');
            AddContextMenuItem("График", OpenChartCommand, glyph: 'P');
            AddContextMenuItem("Отчет", OpenReportCommand, glyph: 's');
            AddContextMenuSeparator();
            AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, glyph: 'Q');
            AddContextMenuItem("Копировать ТМ-адрес в буфер обмена", CopyTmAddrToClipboardCommand, glyph: 'Q');
            AddContextMenuItem("Добавить ТМ-адрес в быстрый список", AddToQuickListCommand, glyph: 'р');
            AddContextMenuSeparator();
            AddContextMenuBindings(element);
        }

        /// <summary>
        /// Accumulators get no control items, only the copy actions, the report and the bindings
        /// entry.
        /// </summary>
        private void BuildContextMenuForElementWithTmAccum(Element element)
        {
            AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, glyph: 'Q');
            AddContextMenuItem("Копировать ТМ-адрес в буфер обмена", CopyTmAddrToClipboardCommand, glyph: 'Q');
            AddContextMenuItem("Добавить ТМ-адрес в быстрый список", AddToQuickListCommand, glyph: 'р');
            AddContextMenuSeparator();
            AddContextMenuItem("Отчет", OpenReportCommand, glyph: 's');
            AddContextMenuSeparator();
            AddContextMenuBindings(element);
        }

        /// <summary>
        /// Elements without a main tag get the name copy only when they have a name. The bindings
        /// entry is always present.
        /// </summary>
        private void BuildContextMenuForSimpleElement(Element element)
        {
            if (!string.IsNullOrEmpty(element.DisplayName))
            {
                AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, glyph: 'Q');
            }
            AddContextMenuBindings(element);
        }

        private void AddContextMenuPlacards(Element element)
        {
            AddContextMenuItem("Плакаты и значки", OpenPlacardsCommand, glyph: 'S');
        }

        private void AddContextMenuTopology(Element element)
        {
            switch (element.TopologyStatus)
            {
                case CimTopologyStatus.CanTraceVoltage:
                    AddContextMenuSeparator();
                    AddContextMenuItem("Найти маршрут до источника напряжения", RequestTopologyVoltageTraceCommand, glyph: 'v');
                    break;
                case CimTopologyStatus.CanTraceGround:
                    AddContextMenuSeparator();
                    AddContextMenuItem("Найти маршрут до источника заземления", RequestTopologyGroundTraceCommand, glyph: 'v');
                    break;
            }
        }

        private void AddContextMenuBindings(Element element)
        {
            AddContextMenuItem("Дополнительно", OpenBindingsCommand, glyph: 'C');
        }

        private void AddContextMenuGroundPlacardItems(Element element)
        {
            if (element.HasGroundPlacard)
            {
                AddContextMenuItem("Снять переносное заземление", RemoveGroundPlacardCommand, glyph: 'U');
            }
            else
            {
                AddContextMenuItem("Установить переносное заземление", AddGroundPlacardCommand, glyph: 'T');
            }
        }

        private void AddContextMenuGapPlacardItems(Element element)
        {
            if (element.HasGapPlacard)
            {
                AddContextMenuItem("Снять расшиновку", RemoveGapPlacardCommand, glyph: 'U');
            }
            else
            {
                AddContextMenuItem("Установить расшиновку", AddGapPlacardCommand, glyph: 'T');
            }
        }

        #endregion


        #region Control Menu

        private async void AddPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }            
            LastSelectedElement = null;
        }

        private async void AddGroundPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            LastSelectedElement = null;
        }

        private async void RemoveGroundPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }            
            LastSelectedElement = null;

        }

        private async void AddGapPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }            
            LastSelectedElement = null;
        }

        private async void RemoveGapPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }            
            LastSelectedElement = null;
        }

        /// <summary>
        /// Telecontrol goes through the status dialog, which checks the mode and selection and
        /// clears the selection itself.
        /// </summary>
        private async void TelecontrolContextMenu(object a)
        {
            CloseCanvasToolTip();
            await OpenTmStatus();
        }

        /// <summary>
        /// Regulation opens the analog dialog through OpenTmAnalog.
        /// </summary>
        private async void TeleregulationContextMenu(object a)
        {
            CloseCanvasToolTip();
            await OpenTmAnalog();
        }

        /// <summary>
        /// Each manual-action handler below follows the same shape. It closes the tooltip and
        /// returns when nothing is selected; otherwise it hands the main tag to the service and
        /// clears the selection after the service call completes.
        /// </summary>
        private async void SwitchStatusManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _schemeTmService.SwitchStatusManually(LastSelectedElement.MainTmStatus);
            LastSelectedElement = null;
        }

        private async void SetStatusBackdateManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _schemeTmService.SetStatusBackdateManually(LastSelectedElement.MainTmStatus);
            LastSelectedElement = null;
        }

        private async void AckStatusContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _schemeTmService.AckStatus(LastSelectedElement.MainTmStatus);
            LastSelectedElement = null;
        }

        private async void InputBreakerSwitchContextMenu(object a)
        {
            CloseCanvasToolTip();
            await InputBreakerSwitch();
        }

        private async void SetAnalogManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _schemeTmService.SetAnalogManually(LastSelectedElement.MainTmAnalog);
            LastSelectedElement = null;
        }

        private async void SetAnalogBackdateManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _schemeTmService.SetAnalogBackdateManually(LastSelectedElement.MainTmAnalog);
            LastSelectedElement = null;
        }

        /// <summary>
        /// UpdateTelemetryInfo is passed as a callback; when invoked, it reloads properties for all
        /// of the scene's tags.
        /// </summary>
        private async void UpdateAnalogTechPropertiesContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _tmAnalogService.UpdateAnalogTechParameters(LastSelectedElement.MainTmAnalog, UpdateTelemetryInfo);
            LastSelectedElement = null;
        }

        private async void OpenAlarmsContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await _tmAnalogService.OpenAlarms(LastSelectedElement.MainTmAnalog, UpdateTelemetryInfo);
            LastSelectedElement = null;
        }

        /// <summary>
        /// Copies the display name as plain text. An element without a name gives only a toast, and
        /// the selection is cleared either way.
        /// </summary>
        private void CopyNameToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();
            var name = LastSelectedElement?.DisplayName;
            if (!string.IsNullOrEmpty(name))
            {
                System.Windows.Clipboard.SetText(name);
                ShowToast($"Наименование \"{name}\" скопировано в буфер обмена");
            }
            else
            {
                ShowToast($"У выбранного элемента нет наименования");
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// The address goes to the clipboard as an application data object built by AppDataFormats,
        /// not as plain text.
        /// </summary>
        private void CopyTmAddrToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();
            var id = LastSelectedElement?.MainTmAddr;
            if (id != null)
            {
                Clipboard.SetDataObject(AppDataFormats.CreateDataObject(id));
                ShowToast($"Адрес {id} скопирован в буфер обмена");
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// Adds the main address to the shell's quick list. No toast is shown.
        /// </summary>
        private async void AddToQuickListContextMenu(object a)
        {
            CloseCanvasToolTip();
            var id = LastSelectedElement?.MainTmAddr;
            if (id != null)
            {
                await _shell.AddToQuickTmTagList(id);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// Because of ?., id is null only when nothing is selected. Otherwise the element id is
        /// copied as text.
        /// </summary>
        private void CopyGuidToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();
            var id = LastSelectedElement?.Id;
            if (id != null)
            {
                Clipboard.SetText(id.ToString());
                ShowToast($"Адрес модели {id} скопирован в буфер обмена");
            }
            LastSelectedElement = null;
        }

        private void CopyScriptPropertyToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();
            // The copied text is a script call template with empty property name and value, to be
            // completed by hand.
            Clipboard.SetText($"setElementProperty({LastSelectedElement.Id}, '', '');");
            ShowToast($"Текст установки свойства скопирован в буфер обмена");
            LastSelectedElement = null;
        }

        private async void OpenPlacardsContextMenu(object a)
        {
            CloseCanvasToolTip();
            await OpenPlacards();
        }

        /// <summary>
        /// Opens the bindings dialog for the selected element. OpenBindings applies the mode and
        /// selection checks.
        /// </summary>
        public async void OpenBindingsContextMenu(object a)
        {
            CloseCanvasToolTip();
            await OpenBindings();
        }

        public async void OpenDocumentInThisTabContextMenu(object documentBinding)
        {
            CloseCanvasToolTip();
            if (documentBinding is BindingNameValue binding)
            {
                // Only the page and element name from the parsed binding are used. The document id
                // comes from the binding value.
                var (documentId, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);
                await OpenDocumentInThisTab(binding.Value, pageId, elementName);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// Same as the this-tab variant: the document id is the binding value, and the page and
        /// element name come from the parsed binding name.
        /// </summary>
        public async void OpenDocumentInNewTabContextMenu(object documentBinding)
        {
            CloseCanvasToolTip();
            if (documentBinding is BindingNameValue binding)
            {
                var (documentId, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);
                await OpenDocumentInNewTab(binding.Value, pageId, elementName);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// Opens the target in an overview dialog through the modal service.
        /// </summary>
        public async void OpenDocumentInOverviewContextMenu(object documentBinding)
        {
            CloseCanvasToolTip();
            if (documentBinding is BindingNameValue binding)
            {
                var (documentId, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);
                await OpenDocumentInOverview(binding.Value, pageId, elementName);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// The global-id open uses only the element name from the parsed binding.
        /// </summary>
        public async void OpenDocumentWithGlobalDocIdContextMenu(object documentBinding)
        {
            CloseCanvasToolTip();
            if (documentBinding is BindingNameValue binding)
            {
                var (documentId, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);
                await OpenDocumentWithGlobalDocId(binding.Value, pageId, elementName);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// The parameter's text is split into program and arguments by StartProcess.
        /// </summary>
        public void StartProcessContextMenu(object processInfo)
        {
            CloseCanvasToolTip();
            StartProcess(processInfo.ToString());
            LastSelectedElement = null;
        }

        /// <summary>
        /// The parameter's text names the script function that the scene invokes.
        /// </summary>
        public void InvokeScriptContextMenu(object functionInfo)
        {
            CloseCanvasToolTip();
            InvokeScriptFunction(functionInfo.ToString());
            LastSelectedElement = null;
        }        

        private async void PermitGroundContextMenu(object a)
        {
        }

        private async void ForbidGroundContextMenu(object a)
        {
        }

        /// <summary>
        /// Unlike most handlers, the trace requests do not clear the selection.
        /// </summary>
        private async void RequestTopologyVoltageTraceContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await RequestTopologyTrace(LastSelectedElement, TmTopologyTraceType.Voltage);
        }

        private async void RequestTopologyGroundTraceContextMenu(object a)
        {
            CloseCanvasToolTip();
            if (LastSelectedElement == null)
            {
                return;
            }
            await RequestTopologyTrace(LastSelectedElement, TmTopologyTraceType.Ground);
        }

        /// <summary>
        /// Chart, events archive and report open in new shell tabs for the selected element's main
        /// address. These three do not close the tooltip, and each clears the selection afterwards.
        /// </summary>
        private void OpenChartContextMenu(object a)
        {
            _shell.OpenChartInNewTab(LastSelectedElement?.MainTmAddr);
            LastSelectedElement = null;
        }

        private void OpenEventsArchiveContextMenu(object a)
        {
            _shell.OpenEventsArchiveInNewTab(LastSelectedElement?.MainTmAddr);
            LastSelectedElement = null;
        }

        private async void OpenReportContextMenu(object a)
        {
            await _shell.OpenReportInNewTab(LastSelectedElement?.MainTmAddr);
            LastSelectedElement = null;
        }

        #endregion

        #region ContextMenu Helpers

        private void ClearContextMenu()
        {
            ContextMenu.Clear();
            // Clearing the menu also drops the selection, which removes the highlight.
            LastSelectedElement = null;
        }

        /// <summary>
        /// Items built here carry the glyph as BelbenoGlyph. The TelerikIcon variants below set
        /// Glyph instead.
        /// </summary>
        private void AddContextMenuItem(string name, ICommand command, bool isEnabled = true, char glyph = '\0')
        {
            ContextMenu.Add(new CommandItem
            {
                DisplayName = name,
                Command = command,
                IsEnabled = isEnabled,
                BelbenoGlyph = glyph,
            });
        }

        private void AddContextMenuItemTelerikIcon(string name, ICommand command, bool isEnabled, char glyph)
        {
            ContextMenu.Add(new CommandItem
            {
                DisplayName = name,
                Command = command,
                IsEnabled = isEnabled,
                Glyph = glyph,
            });
        }

        /// <summary>
        /// Variant with a command parameter, which reaches the command's handler as its argument.
        /// </summary>
        private void AddContextMenuItemWithParameter(string name, ICommand command, object commandParameter, bool isEnabled = true, char glyph = '\0')
        {
            ContextMenu.Add(new CommandItem
            {
                DisplayName = name,
                Command = command,
                CommandParameter = commandParameter,
                IsEnabled = isEnabled,
                BelbenoGlyph = glyph,
            });
        }

        private void AddContextMenuItemTelerikIconWithParameter(string name, ICommand command, object commandParameter, bool isEnabled = true, char glyph = '\0')
        {
            ContextMenu.Add(new CommandItem
            {
                DisplayName = name,
                Command = command,
                CommandParameter = commandParameter,
                IsEnabled = isEnabled,
                Glyph = glyph,
            });
        }

        /// <summary>
        /// Separator between menu groups.
        /// </summary>
        private void AddContextMenuSeparator()
        {
            ContextMenu.Add(new SeparatorItem());
        }

        /// <summary>
        /// Same item shape as AddContextMenuItem, added to the tool menu instead.
        /// </summary>
        private void AddExtraContextMenuItem(string name, ICommand command, bool isEnabled = true, char glyph = '\0')
        {
            ExtraContextMenu.Add(new CommandItem
            {
                DisplayName = name,
                Command = command,
                IsEnabled = isEnabled,
                BelbenoGlyph = glyph,
            });
        }

        private void AddExtraContextMenuSeparator()
        {
            ExtraContextMenu.Add(new SeparatorItem());
        }

        private void AddExtraContextMenuToggleItem(string name, Action<bool> callback)
        {
            // The toggle callback runs from the coercion hook, and the requested state is always
            // accepted.
            ExtraContextMenu.Add(new CheckableItem(false)
            {
                DisplayName = name,
                CoerceInputHook = (isChecked) =>
                {
                    callback(isChecked);
                    return isChecked;
                },
            });
        }

        #endregion

        #endregion

        #endregion

        #region Side Screens Common

        private SideScreen _sideScreen;
        /// <summary>
        /// The side panel host, created once in the constructor. Its panels are added on each load.
        /// </summary>
        public SideScreen SideScreen
        {
            get => _sideScreen;
            private set
            {
                if (Equals(_sideScreen, value))
                {
                    return;
                }
                _sideScreen = value;
                OnPropertyChanged(nameof(SideScreen));
            }
        }

        private void RegisterSideScreen()
        {
            SideScreen = new SideScreen {Parent = this};
        }

        /// <summary>
        /// Adds the catalog, TM, script log and search panels, in that order.
        /// </summary>
        private void InitializeSideScreens()
        {
            InitializeCatalogDocument();
            InitializeTmDocument();
            InitializeScriptLogDocument();
            InitializeSearchDocument();
        }

        #endregion

        #region Side Screens Catalog

        private SideScreenItem _catalogScreen;

        private void InitializeCatalogDocument()
        {
            _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
        }

        private void ToggleSideScreenCatalog()
        {
            SideScreen.TogglePanel(_catalogScreen);
        }

        #endregion

        #region Side Screens Tm

        private SideScreenItem _tmScreen;
        private ISchemeTmDocument _tmDocument;

        /// <summary>
        /// A missing panel, or a document of another type, leaves _tmDocument null, and SetOwner is
        /// skipped.
        /// </summary>
        private void InitializeTmDocument()
        {
            _tmScreen = SideScreen.AddItem(VarKeys.SchemeTm);
            _tmDocument = _tmScreen?.GetDocument() as ISchemeTmDocument;
            _tmDocument?.SetOwner(this);
        }

        /// <summary>
        /// The panel gets snapshots of the scene's indexed tags taken at toggle time.
        /// </summary>
        private void ToggleSideScreenTm()
        {
            ToggleSideScreenTm(
                _scene.IndexedTmStatuses.Values.ToList(),
                _scene.IndexedTmAnalogs.Values.ToList(),
                _scene.IndexedTmAccums.Values.ToList(),
                "Телеметрия схемы");
        }

        /// <summary>
        /// The input is set on every toggle, whether the panel is opening or closing.
        /// </summary>
        public void ToggleSideScreenTm(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums, string name)
        {
            _tmDocument.SetInput(statuses, analogs, accums, name);                        
            SideScreen.TogglePanel(_tmScreen);
        }

        #endregion

        #region Side Screens ScriptLog

        private SideScreenItem _scriptLogScreen;
        private ISchemeScriptLogDocument _scriptLogDocument;        

        /// <summary>
        /// The script log panel gets this document as owner, like the TM panel.
        /// </summary>
        private void InitializeScriptLogDocument()
        {
            _scriptLogScreen = SideScreen.AddItem(VarKeys.SchemeScriptLog);
            _scriptLogDocument = _scriptLogScreen?.GetDocument() as ISchemeScriptLogDocument;
            _scriptLogDocument?.SetOwner(this);
        }

        /// <summary>
        /// The panel can be toggled only while the scene has scripts and logging is allowed.
        /// </summary>
        private void ToggleSideScreenScriptLogViewer()
        {
            if (!IsScriptLogViewerAvailable)
            {
                return;
            }
            SideScreen.TogglePanel(_scriptLogScreen);
        }

        #endregion

        #region Side Screens Search

        private SideScreenItem _searchScreen;
        private ICimSchemeSearchDocument _searchDocument;

        /// <summary>
        /// The search panel document gets this document as owner. The Alt hotkeys flip its options
        /// when the panel is open and the inline bar is hidden.
        /// </summary>
        private void InitializeSearchDocument()
        {
            _searchScreen = SideScreen.AddItem(VarKeys.CimSchemeSearch);
            _searchDocument = _searchScreen?.GetDocument() as ICimSchemeSearchDocument;
            _searchDocument?.SetOwner(this);
        }
        #endregion

        /// <summary>
        /// Hiding the panel also drops the selection and its highlight.
        /// </summary>
        public void HideSideScreen()
        {
            SideScreen.HidePanel();
            LastSelectedElement = null;
        }

        #region New Ctx Menus

        /// <summary>
        /// The modal service closes any open workspace dialogs first, so only one scheme dialog is
        /// shown at a time.
        /// </summary>
        public async Task ReOpenModalWindow(IDocument document)
        {
            await PrepareModalService().ShowAsync(document);
        }

        /// <summary>
        /// Opens the status dialog for the selected element's main status. Read-only modes and an
        /// empty selection return without clearing anything; otherwise the selection is cleared
        /// once ShowAsync completes.
        /// </summary>
        public async Task OpenTmStatus()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            if (LastSelectedElement.HasMainTmStatus)
            {
                // The dialog is made through IoC and configured with the owner, the status and
                // whether the element has placards, then prepared in two steps before it is shown.
                var doc = _infr.MakeDocumentByIoC<ISchemeTmStatus>()
                    .SetOwner(this)
                    .SetInput(LastSelectedElement.MainTmStatus)
                    .SetHasPlacards(LastSelectedElement.HasPlacards);
                await doc.Prepare();
                await doc.PrepareBindings(LastSelectedElement.Bindings);
                await PrepareModalService().ShowAsync(doc);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// Delegates the analog dialog to the scheme TM service. An element without a main analog
        /// only loses its selection.
        /// </summary>
        public async Task OpenTmAnalog()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            if (LastSelectedElement.HasMainTmAnalog)
            {
                await _schemeTmService.OpenAnalog(LastSelectedElement.MainTmAnalog);
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// Same pattern as OpenTmAnalog, for the main accumulator.
        /// </summary>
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
            LastSelectedElement = null;
        }

        private async Task OpenBindings()
        {
            if (AreMouseActionsDisabled || LastSelectedElement == null)
            {
                return;
            }
            var selectedElement = LastSelectedElement;
            // The selected element is captured before the dialog opens. After it closes, the
            // selection is cleared only if the dialog did not change it, so a focus made from
            // inside the dialog survives.
            await PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ICimSchemeBindings>()
                .SetOwner(this)
                .SetInput(LastSelectedElement.Bindings, SelectedBindingsMode));
            if (LastSelectedElement == selectedElement)
            {
                LastSelectedElement = null;
            }
        }


        private async Task AddPermittedGround()
        {
            CloseCanvasToolTip();
        }

        private async Task InputBreakerSwitch()
        {
        }

        private async Task RequestTopologyTrace(Element element, TmTopologyTraceType type)
        {
        }

        public async Task AckAll()
        {
            if (!_userService.CanAck())
            {
                ShowToastError("Недостаточно прав для квитирования");
                return;
            }

            // Acks are sent one at a time, only for initialised unacknowledged tags. Accumulators
            // are not included.
            foreach (var status in _scene.IndexedTmStatuses.Values.Where(s => s.IsInit && s.IsUnacked))
            {
                // Each ack is awaited in turn. An exception stops the remaining acks and the final
                // toast.
                await _api.AckStatus(status);
            }

            foreach (var analog in _scene.IndexedTmAnalogs.Values.Where(a => a.IsInit && a.IsUnacked))
            {
                await _api.AckAnalog(analog);
            }            

            ShowToast("Команда квитирования на схеме подана");
        }

        /// <summary>
        /// The binding's page number is 1-based and is stored 0-based in the context. For example,
        /// page 3 becomes PageId 2, and a missing page with an element name becomes 0.
        /// </summary>
        private async Task OpenDocumentInThisTab(string documentId, int? pageId, string elementName)
        {
            if (!Guid.TryParse(documentId, out var docId))
            {
                ShowToastError("Некорректный идентификатор документа");
                return;
            }

            if (!string.IsNullOrEmpty(elementName) || pageId.HasValue)
            {
                // Replaces the content of the current workspace tab. A false result means the
                // document was not found.
                if (!await _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), docId,
                    documentContext: new SchemeContext { PageId = pageId.HasValue ? pageId.Value - 1 : 0, ElementNameToHighlight = elementName }))
                {
                    ShowToastError("Ошибка: документ не найден в базе");
                }
            }
            else
            {
                if (!await _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), docId))
                {
                    ShowToastError("Ошибка: документ не найден в базе");
                }
            }
        }

        /// <summary>
        /// Opens the target in a new tab, with the same page and element handling as
        /// OpenDocumentInThisTab.
        /// </summary>
        private async Task OpenDocumentInNewTab(string documentId, int? pageId, string elementName)
        {
            if (!Guid.TryParse(documentId, out var docId))
            {
                ShowToastError("Некорректный идентификатор документа");
                return;
            }

            if (!string.IsNullOrEmpty(elementName) || pageId.HasValue)
            {
                if (!await _shell.OpenDocumentInNewTab(docId,
                    documentContext: new SchemeContext { PageId = pageId.HasValue ? pageId.Value - 1 : 0, ElementNameToHighlight = elementName }))
                {
                    ShowToastError("Ошибка: документ не найден в базе");
                }
            }
            else
            {
                if (!await _shell.OpenDocumentInNewTab(docId))
                {
                    ShowToastError("Ошибка: документ не найден в базе");
                }
            }
        }

        /// <summary>
        /// Overview opens go through PrepareModalService, so other workspace dialogs are closed
        /// first.
        /// </summary>
        private async Task OpenDocumentInOverview(string documentId, int? pageId, string elementName)
        {
            if (!Guid.TryParse(documentId, out var docId))
            {
                ShowToastError("Некорректный идентификатор документа");
                return;
            }

            if (!string.IsNullOrEmpty(elementName) || pageId.HasValue)
            {
                if (!await _shell.OpenDocumentInOverview(
                    PrepareModalService(),
                    docId,
                    documentContext: new SchemeContext { PageId = pageId.HasValue ? pageId.Value - 1 : 0, ElementNameToHighlight = elementName }))
                {
                    ShowToastError("Ошибка: документ не найден в базе");
                }
            }
            else
            {
                if (!await _shell.OpenDocumentInOverview(
                    PrepareModalService(),
                    docId))
                {
                    ShowToastError("Ошибка: документ не найден в базе");
                }
            }
        }

        /// <summary>
        /// Only the element name is passed on; the page number is not used for global-id opens.
        /// </summary>
        private async Task OpenDocumentWithGlobalDocId(string documentId, int? pageId, string elementName)
        {
            if (!Guid.TryParse(documentId, out var docId))
            {
                ShowToastError("Некорректный идентификатор документа");
                return;
            }

            if (!await _shell.OpenDocumentWithGlobalDocId(docId, documentContext: new SchemeContext {ElementNameToHighlight = elementName}))
            {
                ShowToastError("Ошибка: документ не найден в базе");
            }
        }

        /// <summary>
        /// The map placemark id must parse as a Guid, and the map opens in a new or existing tab.
        /// </summary>
        public void OpenMapPlacemark(string mapPlacemarkId)
        {
            if (!Guid.TryParse(mapPlacemarkId, out var mapPlacemarkGuid))
            {
                ShowToastError("Некорректный идентификатор метки на карте");
                return;
            }

            _shell.OpenMapInNewOrExistingTab(mapPlacemarkGuid);
        }

        private void FollowHyperlink(string link)
        {
            var element = _scene.FindElementByHyperlink(link);
            if (element == null)
            {
                ShowToastError("Элемент для перехода не найден");
                return;
            }
            TryFocusOnElement(element);
        }

        /// <summary>
        /// The process line is split into a file name and arguments, and the arguments pass through
        /// _infr.ProcessServiceArguments before the process starts.
        /// </summary>
        public void StartProcess(string processInfo)
        {
            var (processPath, arguments) = ProcessUtil.SplitFilenameArguments(processInfo);
            ProcessUtil.Start(processPath, _infr.ProcessServiceArguments(arguments));
        }

        public IModalService PrepareModalService()
        {
            var modalService = GetRelevantModalService();
            // Only workspace modal services have dialogs to close. Other services are returned as
            // they are.
            if (modalService is IWorkspaceModalService ows)
            {
                ows.CloseDialogs();
            }
            return modalService;
        }

        #endregion

        #region Map Navigation

        public void ZoomIn() => ZoomUpView();

        public void ZoomOut() => ZoomDownView();

        /// <summary>
        /// Zooms to 1:1 around the canvas centre, because the step 1 / Scale turns any current
        /// scale into 1. For example, at Scale 2.5 the step is 0.4. The min and max clamp in
        /// ZoomView still applies.
        /// </summary>
        public void Zoom1() => ZoomView(1f / Scale);

        /// <summary>
        /// Fit commands scale the scene to the canvas width, the height or both, and then centre
        /// it.
        /// </summary>
        public void FitToWidth() => FitTo(FitToDimension.Width);

        public void FitToHeight() => FitTo(FitToDimension.Height);

        public void FitToWindow() => FitTo(FitToDimension.Window);

        /// <summary>
        /// Each flag closes one transient part of the UI, and all of them are closed by default.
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

        public void ToggleCatalog()
        {
            // Opening the catalog also closes the zoom menu, tooltip and search container, but
            // leaves the side panel to be toggled.
            CloseExtra(true, false);
            ToggleSideScreenCatalog();
        }

        public void ToggleZoomMenu()
        {
            // The zoom menu toggle leaves its own visibility alone here and closes only the other
            // extras.
            CloseExtra(false);
            IsZoomMenuVisible = !IsZoomMenuVisible;
        }

        /// <summary>
        /// Opening the TM panel first closes the zoom menu, tooltip and search bar, like the
        /// catalog.
        /// </summary>
        public void ToggleTm()
        {
            CloseExtra(true, false);
            ToggleSideScreenTm();
        }

        /// <summary>
        /// Availability is checked here and again in ToggleSideScreenScriptLogViewer.
        /// </summary>
        public void ToggleScriptLogViewer()
        {
            if (!IsScriptLogViewerAvailable)
            {
                return;
            }
            ToggleSideScreenScriptLogViewer();
        }

        private void ReloadDocument()
        {
            // A reload goes through the normal doc-id change with an empty context, so no focus
            // target is reapplied.
            TryChangeDocIdAsync(new VarKey(DocumentId), new CimSchemeContext());
        }

        /// <summary>
        /// Opens the external editor on a DTO built from the current id and name. Any exception is
        /// shown as a toast and does not reach the caller.
        /// </summary>
        public async void UpdateContent()
        {
            // The DTO is rebuilt from this document's fields rather than fetched again.
            var dto = new DocumentDto { Id = DocumentId, Name = DocumentName, DocType = DocType };
            var documentHelper = DocumentHelper.Create(DocType);
            try
            {
                ShowToast("Открывается редактор, вы можете продолжать работу с документом");
                // A true result means changes were saved to the database. The user then chooses
                // between an immediate reload and a later one.
                if (await documentHelper.UpdateContent(dto, true))
                {
                    // InDisposing is checked after the editor returns, so a document closed while
                    // the editor was open is not asked to reload.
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
                    // A false result means the editor saved nothing.
                    ShowToast("Файл не изменен");
                }
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        /// <summary>
        /// Opens one events archive for all status and analog addresses of the scene. Accumulators
        /// are not included, and a scene with neither shows a toast instead.
        /// </summary>
        public void OpenEventsArchive()
        {
            var addresses = _scene.IndexedTmStatuses.Values.Select(a => a.TmAddr)
                .Concat(_scene.IndexedTmAnalogs.Values.Select(a => a.TmAddr)).ToList();
            if (addresses.Count == 0)
            {
                ShowToast("На схеме отсутствуют сигналы и измерения");
                return;
            }
            _shell.OpenEventsArchiveInNewTab(addresses);
        }

        /// <summary>
        /// The three toggles below switch a scene display mode and then repaint.
        /// </summary>
        private void ToggleOutputDebugInformation(bool isActive)
        {
            _scene.SetIsOutputDebugInformation(isActive);
            InvalidateCanvas();
        }

        private void ToggleHighlightAbnormalStatuses(bool isActive)
        {
            _scene.SetIsHighlightAbnormalStatusesActive(isActive);
            InvalidateCanvas();
        }

        private void ToggleHighlightNormalOffForNonGroundingStatuses(bool isActive)
        {
            _scene.SetIsHighlightNormalOffForNonGroundingStatusesActive(isActive);
            InvalidateCanvas();
        }

        /// <summary>
        /// Flattens the equipment of all current traces into one id list. For example, traces with
        /// 3 and 2 items give 5 ids, with duplicates kept. No traces clears the highlight.
        /// </summary>
        private void HighlightTopologyTrace()
        {
            var results = _infr.Shell.ModelTopologyTraces;
            if (results.IsNullOrEmpty())
            {
                _scene?.ClearTopologyTraceElementsToHighlight();
            }
            else
            {
                _scene?.SetTopologyTraceElementsToHighlight(results.SelectMany(trace => trace.Equipment).Select(eq => eq.Id).ToList());
            }
        }

        private void OpenScenePngFileCustomCommand()
        {
            if (string.IsNullOrEmpty(_openPngCustomCommandText))
            {
                return;
            }
            // The file goes to the documents folder under the document name, with spaces replaced
            // by underscores. The same file is overwritten on every run.
            var filename = Path.Combine(_infr.EnsureDocumentsPath(), DocumentName.Replace(" ", "_") + ".png");
            using (var stream = File.OpenWrite(filename))
            {
                // A width and height of -1 are passed for the full-scene export here and in
                // SaveSmallSceneToFile, with origin 0,0 at scale 1.
                _scene.PaintToStream(stream, 0f, 0f, 1f, -1, -1);
            }
            try
            {
                // The custom command receives the file path as its argument. Only starting it is
                // guarded; an error while painting the file is not caught here.
                ProcessUtil.Start(_openPngCustomCommandText, filename);
                ShowToast("Команда выполнена");
            }
            catch (Exception ex)
            {
                ShowToastError("Ошибка команды: " + ex.Message);
            }
        }

        private async void SaveSceneToFile()
        {
            // A cancelled save dialog writes nothing.
            if (!_infr.TryGetSaveFileName("png", "Png|*.png", DocumentName, out var filename, null))
            {
                return;
            }
            // Scenes under 10000 pixels on both sides are written as a single image. Larger ones
            // are split into tiles, which keeps each bitmap bounded in size.
            if (_scene.SizeX < 10000 && _scene.SizeY < 10000)
            {
                SaveSmallSceneToFile(filename);
            }
            else
            {
                await SaveBigSceneToFile(filename);
            }
        }

        /// <summary>
        /// Paints the whole scene at origin 0,0 and scale 1 into one file.
        /// </summary>
        private void SaveSmallSceneToFile(string filename)
        {
            using (var stream = File.OpenWrite(filename))
            {
                _scene.PaintToStream(stream, 0f, 0f, 1f, -1, -1);
            }
            ShowToast("Схема сохранена в файл " + filename);
        }

        private async Task SaveBigSceneToFile(string filename)
        {
            var (sizeLimitX, sizeLimitY) = await _infr.TryGetLetterDimensions(PrepareModalService());
            // A zero dimension means the size dialog was cancelled, so nothing is written and the
            // busy state is never entered.
            if (sizeLimitX == 0 || sizeLimitY == 0)
            {
                return;
            }
            // The scene is split into tiles of the chosen letter size, rounding up so the right
            // and bottom edges are covered. For example, 25000 / 10000 gives 3 columns.
            var countX = (int)Math.Ceiling((double)_scene.SizeX / sizeLimitX);
            var countY = (int)Math.Ceiling((double)_scene.SizeY / sizeLimitY);
            // For example, a 25000 x 15000 scene with 10000 x 10000 tiles gives 3 x 2 = 6 files,
            // named from name-1-1.png to name-2-3.png.
            var count = countX * countY;
            BusyContent = "Сохранение схемы в файлы...";
            IsBusy = true;
            try
            {
                for (var yIndex = 0; yIndex < countY; yIndex++)
                {
                    for (var xIndex = 0; xIndex < countX; xIndex++)
                    {
                        // The counter is 1-based for display. For example, row 1, column 2 in a
                        // 3-column grid is tile 1 * 3 + 2 + 1 = 6.
                        BusyContent = $"Сохранение схемы в файлы, {yIndex * countX + xIndex + 1} из {count}...";
                        // The delay yields to the dispatcher so that the updated busy text is
                        // shown before the next tile is painted on this thread.
                        await Task.Delay(500);
                        // File names carry 1-based row then column suffixes next to the chosen
                        // name, with its extension stripped and .png added again.
                        using (var stream = File.OpenWrite($"{Path.ChangeExtension(filename, null)}-{yIndex + 1}-{xIndex + 1}.png"))
                        {
                            // Painting at a negative offset of a whole tile brings that tile to
                            // the origin of a tile-sized surface at 1:1 scale.
                            _scene.PaintToStream(stream, -xIndex * sizeLimitX, -yIndex * sizeLimitY, 1f, sizeLimitX, sizeLimitY);
                        }
                    }
                }
                // The toast gives the file count with the matching plural form of the word.
                ShowToast($"Схемы сохранена в {count} {PluralUtil.GetDeclension(count, "файл", "файла", "файлов")} {filename}");
            }
            catch (Exception)
            {
                // Any failure stops the remaining tiles. Tiles already written stay on disk, and
                // the busy overlay is cleared in finally.
                ShowToastError("Ошибка при сохранении схемы в файл");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Saves exactly what is on screen, using the current X, Y and Scale with the canvas size
        /// as the image size.
        /// </summary>
        private void SaveSceneVisibleFragmentToFile()
        {
            if (!_infr.TryGetSaveFileName("png", "Png|*.png", DocumentName, out var filename, null))
            {
                return;
            }
            using (var stream = File.OpenWrite(filename))
            {
                _scene.PaintToStream(stream, X, Y, Scale, (int)_view.GetCanvasWidth(), (int)_view.GetCanvasHeight());
            }
            ShowToast("Фрагмент схемы сохранен в файл " + filename);
        }

        #endregion

        #region Navigator

        /// <summary>
        /// Largest navigator size in pixels, from user settings. The scene is scaled to fit inside
        /// both limits.
        /// </summary>
        private int _navigatorMaxWidth;
        private int _navigatorMaxHeight;

        private bool _isNavigatorVisible;
        /// <summary>
        /// Whether the navigator is shown. It is switched off for overview documents.
        /// </summary>
        public bool IsNavigatorVisible
        {
            get => _isNavigatorVisible;
            set
            {
                if (_isNavigatorVisible == value)
                {
                    return;
                }
                _isNavigatorVisible = value;
                OnPropertyChanged(nameof(IsNavigatorVisible));
            }
        }

        private float _navigatorWidth;
        /// <summary>
        /// Navigator size in pixels, set from the scene size and NavigatorScale after each load.
        /// </summary>
        public float NavigatorWidth
        {
            get => _navigatorWidth;
            private set
            {
                if (_navigatorWidth == value)
                {
                    return;
                }
                _navigatorWidth = value;
                OnPropertyChanged(nameof(NavigatorWidth));
            }
        }

        private float _navigatorHeight;
        public float NavigatorHeight
        {
            get => _navigatorHeight;
            private set
            {
                if (_navigatorHeight == value)
                {
                    return;
                }
                _navigatorHeight = value;
                OnPropertyChanged(nameof(NavigatorHeight));
            }
        }

        private HorizontalAlignment _navigatorHorizontalAlignment;
        /// <summary>
        /// Navigator corner alignment, derived from the configured corner.
        /// </summary>
        public HorizontalAlignment NavigatorHorizontalAlignment
        {
            get => _navigatorHorizontalAlignment;
            private set
            {
                if (_navigatorHorizontalAlignment == value)
                {
                    return;
                }
                _navigatorHorizontalAlignment = value;
                OnPropertyChanged(nameof(NavigatorHorizontalAlignment));
            }
        }

        private VerticalAlignment _navigatorVerticalAlignment;
        public VerticalAlignment NavigatorVerticalAlignment
        {
            get => _navigatorVerticalAlignment;
            private set
            {
                if (_navigatorVerticalAlignment == value)
                {
                    return;
                }
                _navigatorVerticalAlignment = value;
                OnPropertyChanged(nameof(NavigatorVerticalAlignment));
            }
        }

        private float _navigatorScale;
        /// <summary>
        /// Ratio of navigator pixels to scene units. CorrectedNavigatorCoord divides by it to map
        /// navigator distances back to the scene.
        /// </summary>
        public float NavigatorScale
        {
            get => _navigatorScale;
            private set
            {
                if (_navigatorScale == value)
                {
                    return;
                }
                _navigatorScale = value;
                OnPropertyChanged(nameof(NavigatorScale));
            }
        }

        /// <summary>
        /// Copies the navigator limits and default visibility, and maps the configured corner to a
        /// pair of alignments.
        /// </summary>
        private void UpdateNavigatorSettings(UserSettingsDto userSettings)
        {
            _navigatorMaxWidth = userSettings.SchemeNavigatorMaxWidth;
            _navigatorMaxHeight = userSettings.SchemeNavigatorMaxHeight;
            IsNavigatorVisible = userSettings.IsSchemeNavigatorVisibleByDefault;
            switch (userSettings.SchemeNavigatorLocation)
            {
                case SettingsCornerLocation.TopLeft:
                    NavigatorHorizontalAlignment = HorizontalAlignment.Left;
                    NavigatorVerticalAlignment = VerticalAlignment.Top;
                    break;
                case SettingsCornerLocation.TopRight:
                    NavigatorHorizontalAlignment = HorizontalAlignment.Right;
                    NavigatorVerticalAlignment = VerticalAlignment.Top;
                    break;
                case SettingsCornerLocation.BottomLeft:
                    NavigatorHorizontalAlignment = HorizontalAlignment.Left;
                    NavigatorVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default: //SettingsCornerLocation.BottonRight
                    NavigatorHorizontalAlignment = HorizontalAlignment.Right;
                    NavigatorVerticalAlignment = VerticalAlignment.Bottom;
                    break;
            }
        }

        private void UpdateNavigatorSizeBasedOnScene(Scene scene)
        {
            if (IsOverview)
            {
                IsNavigatorVisible = false;
                return;
            }
            // The smaller of the two ratios keeps the whole scene inside both maximum navigator
            // dimensions. For example, a 4000x2000 scene with a 200x200 limit gives min(0.05, 0.1)
            // = 0.05, so the navigator is 200x100.
            NavigatorScale = Math.Min((float) _navigatorMaxWidth / scene.SizeX, (float) _navigatorMaxHeight / scene.SizeY);
            NavigatorWidth = scene.SizeX * NavigatorScale;
            NavigatorHeight = scene.SizeY * NavigatorScale;
        }

        /// <summary>
        /// Toggles the navigator. Painting and clicks check this flag.
        /// </summary>
        public void ToggleNavigator()
        {
            IsNavigatorVisible = !IsNavigatorVisible;
        }

        #endregion

        #region Binding

        /// <summary>
        /// Set on the first drag move with a recorded start point. A button release then ends the
        /// drag instead of counting as a click.
        /// </summary>
        private bool _isViewDragged;
        /// <summary>
        /// Set while a pinch runs and for 100 ms afterwards. Mouse drags and clicks are ignored
        /// during that time.
        /// </summary>
        private bool _isViewPinched;
        /// <summary>
        /// Set once the overview dialog has been sized and fitted. Overview painting waits for it,
        /// and nothing here resets it.
        /// </summary>
        private bool _isDialogWindowReady;

        /// <summary>
        /// Scheme content visibility. It is hidden during a load and shown only after success.
        /// </summary>
        private bool _isContainerVisible;
        public bool IsContainerVisible
        {
            get => _isContainerVisible;
            set
            {
                if (_isContainerVisible == value)
                {
                    return;
                }
                _isContainerVisible = value;
                OnPropertyChanged(nameof(IsContainerVisible));
            }
        }

        /// <summary>
        /// The blink phase starts on, so unacknowledged elements are drawn before the first blink
        /// event.
        /// </summary>
        private bool _isUnackedBlinkPhaseOn = true;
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
                OnPropertyChanged(nameof(IsUnackedBlinkPhaseOn));
            }
        }

        private float _x;
        /// <summary>
        /// Screen offset of the scene origin in pixels. A scene point x appears at X + x * Scale.
        /// </summary>
        public float X
        {
            get => _x;
            set
            {
                // Exact float comparison is used only to skip redundant notifications. Any change
                // repaints the canvas and repositions widgets through OnXChanged.
                if (_x == value)
                {
                    return;
                }
                _x = value;
                // A combined OptionalBindingXY notification is raised for bindings that follow
                // both coordinates.
                OnPropertyChanged("OptionalBindingXY");
                OnXChanged();
                OnPropertyChanged(nameof(X));
            }
        }

        private float _y;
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
                OnPropertyChanged("OptionalBindingXY");
                OnYChanged();
                OnPropertyChanged(nameof(Y));
            }
        }

        private float _scale;
        /// <summary>
        /// Screen pixels per scene unit. The zoom paths clamp it to the limits in the scheme
        /// settings.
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
                // OptionalBindingScale is raised alongside Scale for bindings that use that name.
                OnPropertyChanged("OptionalBindingScale");
                OnScaleChanged();
                OnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>
        /// Last hover position in screen pixels, -1 until the first move.
        /// </summary>
        private float _viewMouseX = -1f;
        private float _viewMouseY = -1f;
        /// <summary>
        /// Drag anchor in screen pixels. A value of -1 means no drag has started.
        /// </summary>
        private float _viewDragX = -1f;
        private float _viewDragY = -1f;

        /// <summary>
        /// One-shot hover timer. Its callback opens the tooltip for the element under the last
        /// hover position.
        /// </summary>
        private readonly Timer _elementToolTipTimer;
        /// <summary>
        /// Element whose tooltip is open, or null when none is open.
        /// </summary>
        private Element _elementToolTip;

        /// <summary>
        /// Tooltip rows rebuilt for each tooltip. It is a plain list, and the view reads it when
        /// OpenToolTip is called.
        /// </summary>
        public List<SchemeToolTipItem> ElementToolTipItems { get; } = new List<SchemeToolTipItem>();

        private Element _lastSelectedElement;
        private Element LastSelectedElement
        {
            get => _lastSelectedElement;
            set
            {
                // Every selection change forwards the element to the scene as its highlight and
                // repaints, so assigning null also clears the highlight.
                if (Equals(_lastSelectedElement, value))
                {
                    return;
                }
                _lastSelectedElement = value;
                OnLastSelectedElementChanged();
                OnPropertyChanged(nameof(LastSelectedElement));
            }
        }

        public void CanvasMainPaintSurface(SKPaintSurfaceEventArgs e)
        {
            // The overview canvas is not painted until its dialog size has been applied, which
            // avoids a frame at the wrong fit.
            if (IsOverview && !_isDialogWindowReady)
            {
                return;
            }
            // The whole scene is painted with the current transform into the surface's size.
            _scene?.Paint(e.Surface.Canvas, X, Y, Scale, e.Info.Width, e.Info.Height);
        }

        /// <summary>
        /// A second surface paints only the unacknowledged layer with the same transform, so both
        /// layers line up.
        /// </summary>
        public void CanvasControlPaintSurface(SKPaintSurfaceEventArgs e)
        {
            _scene?.PaintUnacked(e.Surface.Canvas, X, Y, Scale, e.Info.Width, e.Info.Height);
        }

        private float CorrectedX(float x)
        {
            // Converts a screen coordinate to a scene coordinate by undoing the pan and then the
            // zoom. For example, screen 300 with X = 100 and Scale = 2 is scene 100.
            return (x - X) / Scale;
        }

        /// <summary>
        /// Vertical counterpart of CorrectedX.
        /// </summary>
        private float CorrectedY(float y)
        {
            return (y - Y) / Scale;
        }

        private void FitTo(FitToDimension dimension)
        {
            if (_scene == null)
            {
                return;
            }
            var sceneWidth = _scene.SizeX;
            var sceneHeight = _scene.SizeY;
            // Canvas size is read from the view, so fitting needs an attached view.
            var canvasWidth = _view.GetCanvasWidth();
            var canvasHeight = _view.GetCanvasHeight();

            // Tests a candidate scale against the requested dimension only. Window requires both
            // sides to fit.
            bool DoesFit(float testScale)
            {
                switch (dimension)
                {
                    case FitToDimension.Width:
                        return sceneWidth * testScale <= canvasWidth;
                    case FitToDimension.Height:
                        return sceneHeight * testScale <= canvasHeight;
                    default:
                        return sceneWidth * testScale <= canvasWidth && sceneHeight * testScale <= canvasHeight;
                }
            }

            // The search starts at 5x and steps down by 0.1 until the scene fits, stopping at 0.1.
            // It then backs up one coarse step and refines by 0.01, giving the largest fitting
            // scale to two decimals without solving the ratio directly.
            var newScale = 5f;

            // When nothing fits even near 0.1, the coarse loop stops there, stepping back gives
            // about 0.2, and the fine loop stops at about 0.1 again.
            while (!DoesFit(newScale))
            {
                newScale -= 0.1f;
                if (newScale <= 0.1)
                {
                    break;
                }
            }

            // The coarse loop overshoots to the first fitting value, so stepping back one 0.1 puts
            // the fine loop just above the boundary. For example, a fit at 0.6 restarts the fine
            // loop at 0.7 and it can settle at 0.63.
            newScale += 0.1f;

            while (!DoesFit(newScale))
            {
                newScale -= 0.01f;
                if (newScale <= 0.1)
                {
                    break;
                }
            }

            // The fitted value is still passed through the min/max clamp, so a very large scene
            // can end up larger than the window when SchemeMinScale is above the fitted scale.
            Scale = GetNormalizedScale(newScale);
            MoveToCenter();
        }

        /// <summary>
        /// Centres the scene on the canvas at the current Scale.
        /// </summary>
        private void MoveToCenter()
        {
            var sceneWidth = _scene.SizeX;
            var sceneHeight = _scene.SizeY;
            var canvasWidth = _view.GetCanvasWidth();
            var canvasHeight = _view.GetCanvasHeight();

            // For example, a scene 600 units wide at Scale 1 on a 1000-pixel canvas leaves 400, so
            // X becomes 200.
            var scaledWidthDifference = canvasWidth - sceneWidth * Scale;
            var scaledHeightDifference = canvasHeight - sceneHeight * Scale;

            // A positive difference means the scaled scene is smaller than the canvas and is
            // centred. When the scene overflows the canvas, the origin is pinned to 0 so the
            // top-left corner stays visible.
            X = scaledWidthDifference > 0 ? (float)Math.Ceiling(scaledWidthDifference / 2) : 0;
            Y = scaledHeightDifference > 0 ? (float)Math.Ceiling(scaledHeightDifference / 2) : 0;
        }

        /// <summary>
        /// Shifts the origin by screen pixels. ignoreScreenLimit skips the visibility check for
        /// zoom moves.
        /// </summary>
        private void Move(float x, float y, bool ignoreScreenLimit = false)
        {
            var newX = X + x;
            var newY = Y + y;
            // A hotkey or drag step is applied only while some part of the scene would remain on
            // screen. Otherwise the move is ignored as a whole, on both axes, so the view cannot
            // be panned into emptiness.
            if (ignoreScreenLimit || _scene.IsAnythingVisibleOnCanvasScreen(newX, newY, Scale, (int)_view.GetCanvasWidth(), (int)_view.GetCanvasHeight()))
            {
                X = newX;
                Y = newY;
            }
        }

        /// <summary>
        /// For example, on a 1000 x 800 canvas at Scale 2, the point (300, 200) gives X = 500 - 600
        /// = -100 and Y = 400 - 400 = 0.
        /// </summary>
        private void CenterViewAtPoint(float x, float y)
        {
            var canvasWidth = _view.GetCanvasWidth() / 2;
            var canvasHeight = _view.GetCanvasHeight() / 2;
            // These are the inverse of CorrectedX/CorrectedY: scene point (x, y) maps to the
            // screen as X + x * Scale. Solving that for the canvas centre gives the origin.
            X = canvasWidth - x * Scale;
            Y = canvasHeight - y * Scale;
        }

        private void MoveZooming(float scale, float centerX, float centerY)
        {
            // The offset is scaled around the zoom centre. For example, with X = 100, centre 400
            // and a step of 1.2, moveX = (100 - 400) * 0.2 = -60, so the origin moves to 40 and
            // the point at 400 stays under the cursor.
            float moveX = (X - centerX) * (scale - 1);
            float moveY = (Y - centerY) * (scale - 1);
            Move(moveX, moveY, true);
        }

        /// <summary>
        /// Multiplies Scale by a step around a screen point, so the point under the zoom centre
        /// stays in place.
        /// </summary>
        private void ZoomView(float scale, float zoomCenterX = -1f, float zoomCenterY = -1f)
        {
            // A negative coordinate means no zoom centre was given, so the canvas centre is used.
            // Callers pass -1 by default, and mouse positions are never negative.
            if (zoomCenterX < 0)
            {
                // For example, on a 1000 x 800 canvas with no centre given, the zoom centre
                // becomes (500, 400).
                zoomCenterX = _view.GetCanvasWidth() / 2;
            }            
            if (zoomCenterY < 0)
            {
                zoomCenterY = _view.GetCanvasHeight() / 2;
            }

            var newScale = Scale * scale;
            // A result strictly between 0.9 and 1.1 but not exactly 1 is snapped to 1:1 by
            // rescaling the step. For example, from 0.85 a zoom-in step of 1.2 gives 1.02, so the
            // step becomes 1.2 / 1.02 and the new scale is exactly 1. This keeps the 1:1 zoom
            // level reachable by repeated wheel steps.
            if (newScale < 1.1f && newScale > 0.9f && !newScale.Equals(1f))
            { 
                scale = scale / newScale;
            }
            
            // The scale is recomputed after the snap so that the min/max clamp below sees the
            // scale that will actually be applied.
            newScale = Scale * scale;

            // Clamping rewrites the step factor rather than the scale itself, so MoveZooming
            // shifts the origin by the same factor that is applied to Scale. That keeps the point
            // under the zoom centre fixed on screen.
            if (newScale < SchemeSettings.SchemeMinScale)
            {
                // For example, at Scale 4.5 with a maximum of 5, a step of 1.2 would give 5.4, so
                // the step becomes 5 / 4.5 and the new scale is exactly 5.
                scale = SchemeSettings.SchemeMinScale / Scale;
            }
            else if (newScale > SchemeSettings.SchemeMaxScale)
            {
                scale = SchemeSettings.SchemeMaxScale / Scale;
            }

            // The move must happen before Scale changes, because MoveZooming reads the current X/Y
            // offsets. It passes ignoreScreenLimit so a zoom step is never refused by the
            // visibility check in Move.
            MoveZooming(scale, zoomCenterX, zoomCenterY);

            Scale *= scale;
        }

        /// <summary>
        /// Zooms in one step. The wheel passes the cursor position, and other callers use the
        /// canvas centre.
        /// </summary>
        private void ZoomUpView(float zoomCenterX = -1f, float zoomCenterY = -1f)
        {
            ZoomView(ScaleStep, zoomCenterX, zoomCenterY);
        }

        private void ZoomDownView(float zoomCenterX = -1f, float zoomCenterY = -1f)
        {
            ZoomView(1f / ScaleStep, zoomCenterX, zoomCenterY);
        }

        /// <summary>
        /// Sets the initial view from the startup setting. Center and TopLeft both start at 1:1,
        /// clamped to the scale limits, while FitToWindow computes a fitting scale.
        /// </summary>
        private void ResetViewCoordsAtStartup()
        {
            switch (SchemeSettings.SchemeStartupLocation)
            {
                case SettingsSchemeStartupLocation.Center:
                    Scale = GetNormalizedScale(1f);
                    MoveToCenter();
                    break;
                case SettingsSchemeStartupLocation.FitToWindow:
                    FitToWindow();
                    break;
                default: //SchemeStartupLocation.TopLeft:
                    Scale = GetNormalizedScale(1f);
                    X = 0f;
                    Y = 0f;
                    break;
            }
        }

        /// <summary>
        /// Clamps a scale to SchemeMinScale and SchemeMaxScale. For example, with limits 0.1 and 5,
        /// 7 becomes 5 and 0.05 becomes 0.1.
        /// </summary>
        private float GetNormalizedScale(float scale)
        {
            if (scale > SchemeSettings.SchemeMaxScale)
            {
                return SchemeSettings.SchemeMaxScale;
            }
            if (scale < SchemeSettings.SchemeMinScale)
            {
                return SchemeSettings.SchemeMinScale;
            }
            return scale;
        }

        public void CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag start is recorded only while the left button is actually down. A value of
            // -1 in _viewDragX means there is no drag in progress.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                (_viewDragX, _viewDragY) = Util.GetCursorPosition(e, sender);
            }
        }

        public async void CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A left-button release that ends a drag never counts as a click. TryStopDragging
            // resets the drag state either way.
            if (TryStopDragging())
            {
                return;
            }
            if (AreMouseActionsDisabled)
            {
                return;
            }
            // Taps delivered during or just after a pinch are ignored. _isViewPinched stays set
            // for 100 ms after the pinch ends for this purpose.
            if (_isViewPinched)
            {
                return;
            }
            // The hit test uses the release position.
            var (x, y) = Util.GetCursorPosition(e, sender);
            // Selecting sets the scene highlight and repaints before the click is handled.
            LastSelectedElement = FindSelectedElement(x, y);
            await HandleCanvasMouseLeftButtonUp();
        }

        private async Task HandleCanvasMouseLeftButtonUp()
        {
            if (LastSelectedElement == null)
            {
                return;
            }
            CloseCanvasToolTip();
            Logger.Information("Click on {Element}", LastSelectedElement);

            // In portable ground mode a click opens placards, or else adds a permitted ground. It
            // never falls through to the telemetry dialogs.
            if (SelectedBindingsMode == CimSchemeBindingsMode.PortableGround)
            {
                if (LastSelectedElement.HasPlacards)
                {
                    await OpenPlacards();
                }
                else if (LastSelectedElement.IsGroundPermitted)
                {
                    await AddPermittedGround();
                }
                return;
            }
            // The order here is status, analog, accumulator, then placards. An element with
            // several main tags opens only the first one, matching the context menu priority.
            if (LastSelectedElement.HasMainTmStatus)
            {
                await OpenTmStatus();
            }
            else if (LastSelectedElement.HasMainTmAnalog)
            {
                await OpenTmAnalog();
            }
            else if (LastSelectedElement.HasMainTmAccum)
            {
                await OpenTmAccum();
            }
            else if (LastSelectedElement.HasPlacards)
            {
                await OpenPlacards();
            }
        }

        /// <summary>
        /// Touch equivalent of a right click. Any drag state is reset, the old menu and selection
        /// are cleared, and the element under the finger gets a context menu.
        /// </summary>
        private void CanvasTapAndHold(object sender, Telerik.Windows.Input.Touch.TouchEventArgs e)
        {
            TryStopDragging();
            CloseCanvasContextMenu();
            if (AreMouseActionsDisabled)
            {
                return;
            }
            var (x, y) = Util.GetCursorPosition(e, sender);
            LastSelectedElement = FindSelectedElement(x, y);
            HandleCanvasMouseRightButtonDown();
        }

        /// <summary>
        /// The old menu is cleared first, which also drops the previous selection, so a right click
        /// on empty space leaves neither a menu nor a selection.
        /// </summary>
        public void CanvasMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseCanvasContextMenu();
            if (AreMouseActionsDisabled)
            {
                return;
            }
            var (x, y) = Util.GetCursorPosition(e, sender);
            LastSelectedElement = FindSelectedElement(x, y);
            HandleCanvasMouseRightButtonDown();
        }

        /// <summary>
        /// No menu is built for empty space.
        /// </summary>
        private void HandleCanvasMouseRightButtonDown()
        {
            if (LastSelectedElement != null)
            {
                OpenCanvasContextMenu();
            }
        }

        /// <summary>
        /// Leaving the canvas closes the tooltip and stops its pending timer.
        /// </summary>
        public void CanvasMouseLeave()
        {
            CloseCanvasToolTip();
        }

        public async void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (_scene == null)
            {
                return;
            }
            var (x, y) = Util.GetCursorPosition(e, sender);
            // A move counts as a drag only with a recorded start point and no pinch. Otherwise it
            // drives the hover tooltip.
            if (Mouse.LeftButton == MouseButtonState.Pressed && _viewDragX >= 0 && !_isViewPinched)
            {
                // The move uses the distance since the last event. The anchor advances even when
                // Move refuses the step, so refused distance is not carried over.
                Move(x - _viewDragX, y - _viewDragY);
                _viewDragX = x;
                _viewDragY = y;
                _isViewDragged = true;
            }
            else
            {
                // The hover position is kept for the tooltip timer callback.
                _viewMouseX = x;
                _viewMouseY = y;
                await HandleCanvasMouseMove();
            }
        }

        private async Task HandleCanvasMouseMove()
        {
            if (_elementToolTip != null)
            {
                // An open tooltip stays while the cursor is over the same element. Moving to
                // another element closes it and restarts the timer.
                if (!await TryCloseCanvasToolTip(FindSelectedElement(_viewMouseX, _viewMouseY)))
                {
                    return;
                }
            }
            // The timer is restarted on every move, so the tooltip appears only after the cursor
            // has rested for ToolTipTimeout (1000 ms).
            _elementToolTipTimer.StopTimer();
            _elementToolTipTimer.StartTimer(ToolTipTimeout);
        }

        /// <summary>
        /// Drags and taps are suppressed from the pinch start until 100 ms after its end.
        /// </summary>
        private void CanvasPinchStarted(object sender, PinchEventArgs e)
        {
            _isViewPinched = true;
        }

        private async void CanvasPinchFinished(object sender, PinchEventArgs e)
        {
            var uiElement = (UIElement)sender;
            // The pinch factor is used directly as the zoom step, so snapping near 1:1 and the
            // scale limits apply just as for the wheel.
            var factor = e.Factor;
            var firstTouchPoint = e.GetTouchPoint1(uiElement).Position;
            var secondTouchPoint = e.GetTouchPoint2(uiElement).Position;
            // The pinch zooms around the midpoint of the two touch points.
            ZoomView((float)factor, (float)(firstTouchPoint.X + secondTouchPoint.X) / 2, (float)(firstTouchPoint.Y + secondTouchPoint.Y) / 2);
            // This delay keeps _isViewPinched set long enough to suppress the mouse events
            // synthesised from the pinch touches.
            await Task.Delay(100);
            _isViewPinched = false;
        }

        /// <summary>
        /// Always resets the drag state. The return value tells whether a real drag took place.
        /// </summary>
        private bool TryStopDragging()
        {
            if (_isViewDragged)
            {
                StopDragging();
                return true;
            }
            StopDragging();
            return false;
        }

        private void StopDragging()
        {
            _viewDragX = -1;
            _viewDragY = -1;
            _isViewDragged = false;
        }

        private void ElementToolTipTick(object state)
        {
            // The timer callback runs on a pool thread, so the hit test and tooltip update are
            // marshalled to the UI thread. The last stored cursor position is used.
            Execute.OnUIThread(() => OpenCanvasToolTip(FindSelectedElement(_viewMouseX, _viewMouseY)));

        }

        /// <summary>
        /// Returns false and keeps the tooltip when the cursor is still over the same element.
        /// Otherwise it closes the tooltip and returns true.
        /// </summary>
        private async Task<bool> TryCloseCanvasToolTip(CimSchemeModel.Element element)
        {
            if (ReferenceEquals(_elementToolTip, element))
            {
                return false;
            }
            _view.CloseToolTip();
            // The short delay lets the view finish closing the tooltip before its item list is
            // cleared under it.
            await Task.Delay(100);
            _elementToolTip = null;
            ElementToolTipItems.Clear();
            return true;
        }

        /// <summary>
        /// Closes the tooltip and stops the hover timer before the delay, so the timer does not
        /// fire during the close. The fields are cleared after 100 ms.
        /// </summary>
        private async void CloseCanvasToolTip()
        {
            _view.CloseToolTip();
            _elementToolTipTimer.StopTimer();
            await Task.Delay(100);
            _elementToolTip = null;
            ElementToolTipItems.Clear();
        }

        /// <summary>
        /// Fills the rows first. When the element yields none, the tooltip is closed instead of
        /// opened.
        /// </summary>
        private void OpenCanvasToolTip(CimSchemeModel.Element element)
        {
            PopulateToolTipItems(element);
            // An element with no name, tag or placards gets no tooltip, and a null element clears
            // it.
            if (ElementToolTipItems.Count == 0)
            {
                _view.CloseToolTip();
                _elementToolTip = null;
                return;
            }
            // The tooltip is clickable only when the element leads somewhere.
            _elementToolTip = element;
            _view.OpenToolTip(IsToolTipClickable(element));
        }

        /// <summary>
        /// Rows are the name, then the main tag, then one per placard. For example, a named element
        /// with a tag and 2 placards gives 4 rows and 3 separators.
        /// </summary>
        private void PopulateToolTipItems(Element element)
        {
            ElementToolTipItems.Clear();
            if (element == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(element.DisplayName))
            {
                AddToolTipItem(new SchemeToolTipItemTob { Name = element.DisplayName });
            }
            if (element.HasMainTmTag)
            {
                AddToolTipItem(new SchemeToolTipItemTmTag { TmTag = element.MainTmTag });
            }
            foreach (var placard in element.Placards)
            {
                AddToolTipItem(new SchemeToolTipItemPlacard { Placard = placard.Placard });
            }
        }

        private void AddToolTipItem(SchemeToolTipItem item)
        {
            // A separator is inserted between items but not before the first one.
            if (ElementToolTipItems.Count > 0)
            {
                ElementToolTipItems.Add(new SchemeToolTipItemSeparator());
            }
            ElementToolTipItems.Add(item);
        }

        private static bool IsToolTipClickable(CimSchemeModel.Element element)
        {
            // The tooltip is made clickable only when the element leads somewhere: a main tag, a
            // document binding or a hyperlink.
            return element.HasMainTmTag || element.HasDocumentForClickBinding || element.HasHyperlinkBinding;
        }

        /// <summary>
        /// Wheel up zooms in around the cursor and wheel down zooms out. There is no read-only
        /// check here.
        /// </summary>
        public void CanvasMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var (x, y) = Util.GetCursorPosition(e, sender);
            if (e.Delta > 0)
            {
                ZoomUpView(x, y);
            }
            else
            {
                ZoomDownView(x, y);
            }
        }

        /// <summary>
        /// Hit-tests in scene coordinates, and the current Scale is passed to the scene as well.
        /// </summary>
        private Element FindSelectedElement(float x, float y)
        {
            return _scene?.FindElementUnderCursor(CorrectedX(x), CorrectedY(y), Scale);
        }

        #endregion

        #region Find Element      

        /// <summary>
        /// Focus requests from the event aggregator arrive only while polling is active. They
        /// centre on the first element with the given id.
        /// </summary>
        public Task HandleAsync(EventAggregatorCimEquipment ea, CancellationToken cancellationToken)
        {
            TryFocusOnElement(ea.EquipmentId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies the three targets in order. Each successful one recentres and selects, so the
        /// last target that is found decides the view.
        /// </summary>
        public override void ApplyCustomSettings(object settings)
        {
            if (settings is CimSchemeContext context)
            {
                TryFocusOnTmAddr(context.TmAddrToHighlight);
                TryFocusOnElement(context.ElementToHighlight);
                TryFocusOnElement(context.ElementNameToHighlight);
            }
        }

        /// <summary>
        /// Focuses the element bound to a TM address, and _scene must be loaded.
        /// </summary>
        public bool TryFocusOnTmAddr(TmAddr addr)
        {
            return TryFocusOnElement(_scene.FindElementWithTmAddr(addr));
        }       

        /// <summary>
        /// An empty name is not looked up.
        /// </summary>
        public bool TryFocusOnElement(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return TryFocusOnElement(_scene.FindElementByName(name));
        }

        public bool TryFocusOnElement(Guid id)
        {
            var elements = _scene.FindAllElementsById(id);
            if (elements.Count == 0)
            {
                return false;
            }
            // When several elements share the id, the first one found is focused.
            return TryFocusOnElement(elements[0]);
        }

        public bool TryFocusOnElement(Element element)
        {
            if (element == null)
            {
                return false;
            }
            // Point-like elements are centred on their X/Y. All others are centred on the midpoint
            // of their bounding coordinates.
            if (element is IXyElement)
            {
                CenterViewAtPoint(element.X, element.Y);
            }
            else
            {
                CenterViewAtPoint((element.X1 + element.X2) / 2, (element.Y1 + element.Y2) / 2);
            }
            LastSelectedElement = element;
            return true;
        }

        #endregion

        #region Search

        /// <summary>
        /// MultipleCalls polling: activation and deactivation run repeatedly, and the isFirst and
        /// isLast flags separate one-time work from per-session work.
        /// </summary>
        public override AppBaseNs.Interfaces.PollingStartApproach PollingStartApproach => PollingStartApproach.MultipleCalls;

        /// <summary>
        /// Contexts for this document are CimSchemeContext instances.
        /// </summary>
        public override Type SerializableContextType => typeof(CimSchemeContext);

        /// <summary>
        /// No context is serialised for this document.
        /// </summary>
        protected override object CreateSerializationDocumentContext() => null;

        /// <summary>
        /// Tool buttons shown on the workspace bar for this scheme.
        /// </summary>
        protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new CimSchemeTools(this);

        #region Common body

        /// <summary>
        /// Navigator drag anchor and flag, with the same -1 convention as the main canvas.
        /// </summary>
        private float _navigatorViewDragX = -1f;
        private float _navigatorViewDragY = -1f;
        private bool _isNavigatorViewDragged;

        /// <summary>
        /// The navigator is painted with the main view's transform and canvas size, so it can show
        /// the visible area.
        /// </summary>
        public void CanvasNavigatorPaintSurface(SKPaintSurfaceEventArgs e)
        {
            if (IsOverview || !IsNavigatorVisible)
            {
                return;
            }
            _scene?.PaintNavigator(e.Surface.Canvas, NavigatorScale, X, Y, Scale, (int)_view.GetCanvasWidth(), (int)_view.GetCanvasHeight());
        }

        public void CanvasNavigatorMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                (_navigatorViewDragX, _navigatorViewDragY) = Util.GetCursorPosition(e, sender);
            }
        }

        public void CanvasNavigatorMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TryStopNavigatorDragging())
            {
                return;
            }
            if (IsOverview || !IsNavigatorVisible)
            {
                return;
            }
            var (x, y) = Util.GetCursorPosition(e, sender);

            // For example, with NavigatorScale 0.1 and Scale 1, a click at navigator x 50 gives
            // 500 screen pixels. On an 800-pixel-wide canvas, X becomes -500 + 400 = -100.
            var canvasWidth = _view.GetCanvasWidth() / 2;
            var canvasHeight = _view.GetCanvasHeight() / 2;

            // A click in the navigator centres the main view on that scene point. The negated
            // screen offset of the point plus half the canvas becomes the new origin.
            X = -CorrectedNavigatorCoord(x) + canvasWidth;
            Y = -CorrectedNavigatorCoord(y) + canvasHeight;
        }

        public void CanvasNavigatorMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && _navigatorViewDragX >= 0)
            {
                var (x, y) = Util.GetCursorPosition(e, sender);
                // Dragging inside the navigator moves the main view opposite to the pointer,
                // because the navigator shows the viewport over a fixed scene. This call is
                // subject to the same visibility limit as a normal pan.
                Move(-CorrectedNavigatorCoord(x - _navigatorViewDragX), -CorrectedNavigatorCoord(y - _navigatorViewDragY));
                _navigatorViewDragX = x;
                _navigatorViewDragY = y;
                _isNavigatorViewDragged = true;
            }
        }

        /// <summary>
        /// Same contract as TryStopDragging, for the navigator.
        /// </summary>
        private bool TryStopNavigatorDragging()
        {
            if (_isNavigatorViewDragged)
            {
                StopNavigatorDragging();
                return true;
            }
            StopNavigatorDragging();
            return false;
        }

        private void StopNavigatorDragging()
        {
            _navigatorViewDragX = -1;
            _navigatorViewDragY = -1;
            _isNavigatorViewDragged = false;
        }

        /// <summary>
        /// The navigator wheel zooms around the main canvas centre, not around the cursor.
        /// </summary>
        public void CanvasNavigatorMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                ZoomUpView();
            }
            else
            {
                ZoomDownView();
            }
        }

        /// <summary>
        /// Converts a navigator-pixel distance to screen pixels of the main canvas. For example,
        /// with NavigatorScale 0.1 and Scale 2, 5 navigator pixels are 50 scene units, which is 100
        /// screen pixels.
        /// </summary>
        private float CorrectedNavigatorCoord(float coord) => (coord / NavigatorScale) * Scale;
        #endregion
        #region Retro Mode

        private bool _isRetroMode;
        /// <summary>
        /// Entering or leaving retro mode switches between live polling and historical values, and
        /// mouse actions are disabled while it is on.
        /// </summary>
        public bool IsRetroMode
        {
            get => _isRetroMode;
            set
            {
                if (_isRetroMode == value)
                {
                    return;
                }
                _isRetroMode = value;
                // AreMouseActionsDisabled depends on this flag.
                OnPropertyChanged(nameof(AreMouseActionsDisabled));
                // The handler starts before the IsRetroMode notification. It is async void, so
                // only its work up to the first await runs before that notification.
                OnIsRetroModeChanged();
                OnPropertyChanged(nameof(IsRetroMode));
            }
        }

        private DateTime _retroModeTime;
        /// <summary>
        /// The retro moment. Every change loads historical values for it.
        /// </summary>
        public DateTime RetroModeTime
        {
            get => _retroModeTime;
            set
            {
                if (DateTime.Equals(_retroModeTime, value))
                {
                    return;
                }
                _retroModeTime = value;
                OnRetroModeTimeChanged();
                OnPropertyChanged(nameof(RetroModeTime));
            }
        }

        /// <summary>
        /// Step choices for the retro time buttons, created once per instance.
        /// </summary>
        public IObservableCollection<SchemeRetroTimeStepOption> RetroTimeSteps { get; } = new BindableCollection<SchemeRetroTimeStepOption>(SchemeRetroTimeStepOption.CreateCollection());

        private SchemeRetroTimeStepOption _selectedRetroTimeStep;
        /// <summary>
        /// The chosen retro step. Null makes the buttons move by one second.
        /// </summary>
        public SchemeRetroTimeStepOption SelectedRetroTimeStep
        {
            get => _selectedRetroTimeStep;
            set
            {
                if (Equals(_selectedRetroTimeStep, value))
                {
                    return;
                }
                _selectedRetroTimeStep = value;
                OnPropertyChanged(nameof(SelectedRetroTimeStep));
            }
        }

        public void ToggleRetroMode()
        {
            // The first entry into retro mode starts at the current minute with a one-minute step.
            // Later toggles keep the chosen time and step.
            if (RetroModeTime == default)
            {
                RetroModeTime = DateTime.Now.StripSeconds().StripMilliSeconds();
                SelectedRetroTimeStep = RetroTimeSteps.FirstOrDefault(x => x.Step == SchemeRetroTimeStep.Minutes1);
            }

            IsRetroMode = !IsRetroMode;
        }

        public async void OnIsRetroModeChanged()
        {
            if (IsRetroMode)
            {
                // Live polling is stopped before historical values load so a running poll cannot
                // overwrite them. Topology is cleared because it is not shown for the past.
                StopUpdateServices();
                _scene.ClearAllElementsTopology();
                await UpdateRetroModeTelemetry();
            }
            else
            {
                // On return, all current values are forced in, not just deltas, before polling
                // restarts, because the named-set deltas do not cover the retro period.
                await ForceUpdateTelemetry();
                StartUpdateServices();
            }
        }

        /// <summary>
        /// Each time change reloads historical values for the new moment.
        /// </summary>
        public async void OnRetroModeTimeChanged()
        {
            await UpdateRetroModeTelemetry();
        }

        /// <summary>
        /// All three tag kinds are read for the retro moment concurrently, from snapshots of the
        /// indexed tags, and then the canvas repaints.
        /// </summary>
        private async Task UpdateRetroModeTelemetry()
        {
            await Task.WhenAll(
                _api.UpdateStatusesFromRetro(_scene.IndexedTmStatuses.Values.ToList(), RetroModeTime),
                _api.UpdateAnalogsFromRetro(_scene.IndexedTmAnalogs.Values.ToList(), RetroModeTime),
                _api.UpdateAccumsFromRetro(_scene.IndexedTmAccums.Values.ToList(), RetroModeTime));
            InvalidateCanvas();
        }

        public void MoveRetroTimeLeft()
        {
            // A missing step falls back to one second.
            RetroModeTime = RetroModeTime.AddSeconds(-SelectedRetroTimeStep?.StepInSeconds ?? 1);
        }

        public void MoveRetroTimeRight()
        {
            // For example, a step of 300 s moves the time 5 minutes forward.
            RetroModeTime = RetroModeTime.AddSeconds(SelectedRetroTimeStep?.StepInSeconds ?? 1);
        }

        #endregion

        #region Script Log        

        /// <summary>
        /// User setting that allows the script log viewer.
        /// </summary>
        private readonly bool _isScriptLogAllowed;
        /// <summary>
        /// Set by ScriptPropertyChanged and cleared by InvalidateCanvasAfterUpdateIfNeeded.
        /// </summary>
        private bool _scriptPropertyChanged;

        private bool _isScriptLogViewerAvailable;
        /// <summary>
        /// True only when logging is allowed and the scene has scripted elements.
        /// </summary>
        public bool IsScriptLogViewerAvailable
        {
            get => _isScriptLogViewerAvailable;
            private set
            {
                if (_isScriptLogViewerAvailable == value)
                {
                    return;
                }
                _isScriptLogViewerAvailable = value;
                OnPropertyChanged(nameof(IsScriptLogViewerAvailable));
            }
        }

        /// <summary>
        /// Script messages shown in the log panel, oldest first.
        /// </summary>
        public IObservableCollection<CalcScriptLogItem> ScriptLog { get; } = new BindableCollection<CalcScriptLogItem>();

        private bool _isScriptLogActive = true;
        /// <summary>
        /// Pause switch for the log, which starts on.
        /// </summary>
        public bool IsScriptLogActive
        {
            get => _isScriptLogActive;
            set
            {
                if (_isScriptLogActive == value)
                {
                    return;
                }
                _isScriptLogActive = value;
                OnPropertyChanged(nameof(IsScriptLogActive));
            }
        }

        private void InitializeScriptEngine(Scene scene)
        {            
            // Availability and handlers are set before InitElementsScriptEngine, so messages
            // raised during initialisation are logged.
            IsScriptLogViewerAvailable = _isScriptLogAllowed;
            ClearScriptLog();
            scene.ScriptMessageLogged.AddHandler(AddScriptMessageToLog);
            scene.ScriptPropertyChanged.AddHandler(ScriptPropertyChanged);
            scene.InitElementsScriptEngine();
            // A scene without scripted elements hides the log viewer and detaches the handlers
            // again, so no script messages are collected.
            if (scene.ElementsWithScript.Count == 0)
            {
                IsScriptLogViewerAvailable = false;
                ClearScriptLog();
                scene.ScriptMessageLogged.RemoveHandler(AddScriptMessageToLog);
                scene.ScriptPropertyChanged.RemoveHandler(ScriptPropertyChanged);
            } 
        }

        /// <summary>
        /// Runs every script's update once per main pass. Without a scene nothing runs.
        /// </summary>
        private void InvokeScriptUpdate()
        {
            _scene?.InvokeScriptsUpdate();
        }

        /// <summary>
        /// Script functions from menu items are passed to the scene by name.
        /// </summary>
        public void InvokeScriptFunction(string functionInfo)
        {
            _scene?.InvokeScriptFunction(functionInfo);
        }

        /// <summary>
        /// Every script function is reported as enabled.
        /// </summary>
        public bool IsScriptFunctionEnabled(string functionInfo)
        {
            return true;
        }

        private void ScriptPropertyChanged(Element element, (string, string) property)
        {
            // Each successful script property set is logged and flags a repaint for the end of the
            // main update.
            AddScriptMessageToLog($"'{property.Item1}' <- '{property.Item2}' для ID {element.Id} успешно установлено");
            _scriptPropertyChanged = true;
        }

        private void AddScriptMessageToLog(string message)
        {
            // Messages are dropped while the viewer is unavailable or logging is paused.
            if (!IsScriptLogViewerAvailable || !IsScriptLogActive)
            {
                return;
            }
            // The log is capped through ToolTipTimeout, 1000. Once it holds more than 1000 items,
            // the oldest is removed before each add, so it settles at 1001 entries.
            if (ScriptLog.Count > ToolTipTimeout)
            {
                ScriptLog.RemoveAt(0);
            }

            ScriptLog.Add(new CalcScriptLogItem(message));
            Logger.Debug("Script message: {msg}", message);
        }

        public void ClearScriptLog()
        {
            // The log is cleared under a lock on the collection itself.
            lock (ScriptLog)
            {
                ScriptLog.Clear();
            }            
        }

        #endregion

        #region Search Container

        private bool _isSearchContainerVisible;
        /// <summary>
        /// Inline search bar visibility. Search results update only while the bar is shown.
        /// </summary>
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

        private string _searchText;
        /// <summary>
        /// Setting new text reruns the search when the bar is visible.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                OnSearchTextChanged();
                OnPropertyChanged(nameof(SearchText));
            }
        }

        private bool _isSearchCaseSensitive;

        /// <summary>
        /// Changing case sensitivity reruns the search when the bar is visible.
        /// </summary>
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

        private bool _isSearchWholeWord;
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

        /// <summary>
        /// Matches for the current text, replaced as a whole on each search.
        /// </summary>
        public IObservableCollection<SearchResult> SearchResults { get; } = new BindableCollection<SearchResult>();

        private int _currentSearchResultIndex;
        /// <summary>
        /// 1-based position of the focused match, 0 before the first SearchNext.
        /// </summary>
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

        public void ToggleSearchContainer()
        {
            if (IsSearchContainerVisible)
            {
                CloseSearchContainer();
            }
            else
            {
                OpenSearchContainer();
            }
        }

        /// <summary>
        /// The side search panel first closes the zoom menu, tooltip and search bar, but not the
        /// side panel, and then toggles.
        /// </summary>
        public void ToggleSearchPanel()
        {
            CloseExtra(true, false);
            SideScreen.TogglePanel(_searchScreen);
        }

        /// <summary>
        /// The Alt hotkey toggles whichever search is in use: the inline container first, or else
        /// the side search panel if it is open.
        /// </summary>
        private void ToggleIsSearchCaseSensitive()
        {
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

        public void OpenSearchContainer()
        {
            // CloseExtra also hides the search bar, which is reopened right after.
            CloseExtra();
            IsSearchContainerVisible = true;
            _view.FocusOnSearchText();
            NotifyOfPropertyChange(() => CanSearchNext);
        }

        public void CloseSearchContainer()
        {
            IsSearchContainerVisible = false;
        }

        /// <summary>
        /// The three handlers below rerun the search only when the bar is visible.
        /// </summary>
        public void OnSearchTextChanged()
        {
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

        public List<SearchResult> FindElementsBySearch(string searchText, bool isSearchCaseSensitive, bool isSearchWholeWord)
        {
            return _scene.FindElementsBySearch(searchText, isSearchCaseSensitive, isSearchWholeWord);
        }

        /// <summary>
        /// Reruns the search with the current options, replaces the results and restarts at index
        /// 0.
        /// </summary>
        private void UpdateSearchResults()
        {
            var foundElements = FindElementsBySearch(SearchText, IsSearchCaseSensitive, IsSearchWholeWord);
            SearchResults.Clear();
            SearchResults.AddRange(foundElements);
            CurrentSearchResultIndex = 0;
            NotifyOfPropertyChange(() => CanSearchNext);
        }

        /// <summary>
        /// Enables the search-next action when there is at least one match.
        /// </summary>
        public bool CanSearchNext => SearchResults.Count > 0;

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
            // The index is 1-based while results exist and wraps from the last back to 1. For
            // example, with 3 results the sequence is 1, 2, 3, 1. It is reset to 0 on each new
            // search, so the next F3 shows the first result.
            CurrentSearchResultIndex++;
            if (CurrentSearchResultIndex > SearchResults.Count)
            {
                CurrentSearchResultIndex = 1;
            }
            TryFocusOnElement(SearchResults.ElementAtOrDefault(CurrentSearchResultIndex - 1)?.Element);
        }

        #endregion

        #endregion

        #region Hot Keys

        /// <summary>
        /// Ctrl with numpad plus, minus or 0 zooms, and Ctrl with the arrows pans. Ctrl+F opens
        /// search, F3 goes to the next match, and Alt+C and Alt+W flip the search options.
        /// </summary>
        protected override IList<HotKeyPresentation> CreateHotKeys()
        {
            return new List<HotKeyPresentation>
            {
                HotKeyPresentation.CreateWithCtrl(Key.Add, ZoomInCommand, "Увеличить масштаб", 101),
                HotKeyPresentation.CreateWithCtrl(Key.Subtract, ZoomOutCommand, "Уменьшить масштаб", 102),
                HotKeyPresentation.CreateWithCtrl(Key.NumPad0, Zoom1Command, "Установить масштаб 1:1", 103),
                HotKeyPresentation.CreateWithCtrl(Key.Left, MoveLeftCommand, "Переместить схему налево", 104),
                HotKeyPresentation.CreateWithCtrl(Key.Up, MoveUpCommand, "Переместить схему наверх", 105),
                HotKeyPresentation.CreateWithCtrl(Key.Right, MoveRightCommand, "Переместить схему направо", 106),
                HotKeyPresentation.CreateWithCtrl(Key.Down, MoveDownCommand, "Переместить схему вниз", 107),
                HotKeyPresentation.CreateWithCtrl(Key.F, OpenSearchContainerCommand, "Найти текст на схеме", 108),
                HotKeyPresentation.Create(Key.F3, SearchNextCommand, "Найти текст далее", 109),
                HotKeyPresentation.CreateWithAlt(Key.C, ToggleIsSearchCaseSensitiveCommand, "Искать с учетом регистра", 110),
                HotKeyPresentation.CreateWithAlt(Key.W, ToggleIsSearchWholeWordCommand, "Искать только слово целиком", 111)
            };
        }

        /// <summary>
        /// Hotkey commands follow the same private property pattern as the context menu commands.
        /// </summary>
        private ICommand _OpenSearchContainerCommand;
        private ICommand OpenSearchContainerCommand
        {
            get => _OpenSearchContainerCommand;
            set
            {
                if (Equals(_OpenSearchContainerCommand, value))
                {
                    return;
                }
                _OpenSearchContainerCommand = value;
                OnPropertyChanged(nameof(OpenSearchContainerCommand));
            }
        }

        private ICommand _SearchNextCommand;
        private ICommand SearchNextCommand
        {
            get => _SearchNextCommand;
            set
            {
                if (Equals(_SearchNextCommand, value))
                {
                    return;
                }
                _SearchNextCommand = value;
                OnPropertyChanged(nameof(SearchNextCommand));
            }
        }

        private ICommand _ToggleIsSearchCaseSensitiveCommand;
        private ICommand ToggleIsSearchCaseSensitiveCommand
        {
            get => _ToggleIsSearchCaseSensitiveCommand;
            set
            {
                if (Equals(_ToggleIsSearchCaseSensitiveCommand, value))
                {
                    return;
                }
                _ToggleIsSearchCaseSensitiveCommand = value;
                OnPropertyChanged(nameof(ToggleIsSearchCaseSensitiveCommand));
            }
        }

        private ICommand _ToggleIsSearchWholeWordCommand;
        private ICommand ToggleIsSearchWholeWordCommand
        {
            get => _ToggleIsSearchWholeWordCommand;
            set
            {
                if (Equals(_ToggleIsSearchWholeWordCommand, value))
                {
                    return;
                }
                _ToggleIsSearchWholeWordCommand = value;
                OnPropertyChanged(nameof(ToggleIsSearchWholeWordCommand));
            }
        }

        private ICommand _ZoomInCommand;
        private ICommand ZoomInCommand
        {
            get => _ZoomInCommand;
            set
            {
                if (Equals(_ZoomInCommand, value))
                {
                    return;
                }
                _ZoomInCommand = value;
                OnPropertyChanged(nameof(ZoomInCommand));
            }
        }

        private ICommand _ZoomOutCommand;
        private ICommand ZoomOutCommand
        {
            get => _ZoomOutCommand;
            set
            {
                if (Equals(_ZoomOutCommand, value))
                {
                    return;
                }
                _ZoomOutCommand = value;
                OnPropertyChanged(nameof(ZoomOutCommand));
            }
        }

        private ICommand _Zoom1Command;
        private ICommand Zoom1Command
        {
            get => _Zoom1Command;
            set
            {
                if (Equals(_Zoom1Command, value))
                {
                    return;
                }
                _Zoom1Command = value;
                OnPropertyChanged(nameof(Zoom1Command));
            }
        }

        private ICommand _MoveLeftCommand;
        private ICommand MoveLeftCommand
        {
            get => _MoveLeftCommand;
            set
            {
                if (Equals(_MoveLeftCommand, value))
                {
                    return;
                }
                _MoveLeftCommand = value;
                OnPropertyChanged(nameof(MoveLeftCommand));
            }
        }

        private ICommand _MoveUpCommand;
        private ICommand MoveUpCommand
        {
            get => _MoveUpCommand;
            set
            {
                if (Equals(_MoveUpCommand, value))
                {
                    return;
                }
                _MoveUpCommand = value;
                OnPropertyChanged(nameof(MoveUpCommand));
            }
        }

        private ICommand _MoveRightCommand;
        private ICommand MoveRightCommand
        {
            get => _MoveRightCommand;
            set
            {
                if (Equals(_MoveRightCommand, value))
                {
                    return;
                }
                _MoveRightCommand = value;
                OnPropertyChanged(nameof(MoveRightCommand));
            }
        }

        private ICommand _MoveDownCommand;
        private ICommand MoveDownCommand
        {
            get => _MoveDownCommand;
            set
            {
                if (Equals(_MoveDownCommand, value))
                {
                    return;
                }
                _MoveDownCommand = value;
                OnPropertyChanged(nameof(MoveDownCommand));
            }
        }

        /// <summary>
        /// Move commands add MoveStep to the origin, so a negative X step moves the scene to the
        /// left on screen.
        /// </summary>
        private void RegisterHotKeysCommands()
        {
            OpenSearchContainerCommand = new RelayCommand(_ => OpenSearchContainer());
            SearchNextCommand = new RelayCommand(_ => SearchNext());
            ToggleIsSearchCaseSensitiveCommand = new RelayCommand(_ => ToggleIsSearchCaseSensitive());
            ToggleIsSearchWholeWordCommand = new RelayCommand(_ => ToggleIsSearchWholeWord());
            ZoomInCommand = new RelayCommand(_ => ZoomIn());
            ZoomOutCommand = new RelayCommand(_ => ZoomOut());
            Zoom1Command = new RelayCommand(_ => Zoom1());
            MoveLeftCommand = new RelayCommand(_ => Move(-MoveStep, 0));
            MoveUpCommand = new RelayCommand(_ => Move(0, -MoveStep));
            MoveRightCommand = new RelayCommand(_ => Move(MoveStep, 0));
            MoveDownCommand = new RelayCommand(_ => Move(0, MoveStep));
        }

        #endregion

        #region Widgets Screen

        private WidgetsScreen _widgetsScreen;
        /// <summary>
        /// Widgets layer drawn over the scheme, created once in the constructor.
        /// </summary>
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
                // OptionalBindingWidgetsScreen is raised for bindings that use that name.
                OnPropertyChanged("OptionalBindingWidgetsScreen");
                OnPropertyChanged(nameof(WidgetsScreen));
            }
        }

        private void RegisterWidgetsScreen()
        {
            WidgetsScreen = new WidgetsScreen(this);
        }

        IWidgetsScreen IHaveWidgetsScreen.WidgetsScreen => WidgetsScreen;

        /// <summary>
        /// Widget placement follows the scheme's scale and offset through these members.
        /// </summary>
        double IWidgetsScreenOwner.DocumentScale => Scale;

        Point IWidgetsScreenOwner.DocumentOffset => new Point(X, Y);

        /// <summary>
        /// Canvas size reads 0 when no view is attached.
        /// </summary>
        double IWidgetsScreenOwner.CanvasWidth => _view?.GetCanvasWidth() ?? 0;

        double IWidgetsScreenOwner.CanvasHeight => _view?.GetCanvasHeight() ?? 0;

        /// <summary>
        /// The widgets scope value is fixed at 8 for this document type.
        /// </summary>
        private int SchemeScope => 8;

        private string SchemeId => DocumentId.ToString();

        private VarKey DocFactoryId => FactoryId;

        /// <summary>
        /// Widgets are reloaded on each document load, before the data steps.
        /// </summary>
        private async Task ReloadWidgets()
        {
            await WidgetsScreen.ReloadWidgets();
        }

        /// <summary>
        /// Called on every change of X, Y or Scale so widgets follow the view.
        /// </summary>
        private void UpdateWidgetsAppearance()
        {
            WidgetsScreen.UpdateAppearance();
        }

        #endregion
    }
}
