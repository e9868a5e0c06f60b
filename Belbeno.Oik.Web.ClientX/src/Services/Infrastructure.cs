/*
 * Client-side hub that loads the signed-in user, settings and lookup tables from the HTTP API,
 * applies the visual settings, then starts timers, alerts, server and MQTT services. Start must
 * run first: it fills User and the caches that CanUser and the rest of the app read, and it
 * reports the outcome through IsReady and IsProblem. After that the class serves as a shared entry
 * point for toasts and dialogs, which go through the event bus or JS interop. It also holds page
 * context properties whose setters announce each change on the bus. DisposeAsync stops the
 * services and clears the contexts.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.Models;
using Serilog;

namespace Belbeno.Oik.Web.ClientX.Services
{
    public class Infrastructure : IInfrastructure, IAsyncDisposable
    {
        private readonly IAppTimers _appTimers;
        private readonly IAlertsBroker _alertsBroker;
        private readonly ISoundService _soundService;
        private readonly ILoginService _loginService;
        private readonly IOikHttpApi _api;
        private readonly IMqttClient _mqttClient;
        private readonly IJsInterop _jsInterop;
        private readonly IEventBus _eventBus;
        private readonly IServerService _serverService;
        private readonly SecurityConfig _securityConfig;

        /// <summary>
        /// Set to true only when every load and start step in Start finished without throwing;
        /// DisposeAsync sets it back to false.
        /// </summary>
        public bool IsReady { get; private set; }

        public bool IsProblem { get; private set; }

        public int GridVisibleHeight { get; set; }

        public int WindowWidth { get; set; }

        /// <summary>
        /// These start as empty default instances, so code that reads them before LoadDataContext
        /// runs gets defaults, not null.
        /// </summary>
        public UserInfo User { get; private set; } = new UserInfo();

        public GlobalSettingsDto GlobalSettings { get; private set; } = new GlobalSettingsDto();

        public UserSettingsDto UserSettings { get; private set; } = new UserSettingsDto();

        public SchemeSettings SchemeSettings { get; private set; } = new SchemeSettings();

        public AppConfig AppConfig { get; private set; } = new AppConfig();

        public GridSettings GridSettings { get; private set; } = new GridSettings();

        #region Cached Data

        /// <summary>
        /// The cache dictionaries are read-only properties and are refilled in place, so anyone
        /// holding a reference keeps seeing the current data.
        /// </summary>
        public Dictionary<int, TmPlacardType> PlacardTypes { get; } = new Dictionary<int, TmPlacardType>();

        public Dictionary<int, TmClassStatus> TmStatusesClasses { get; } = new Dictionary<int, TmClassStatus>();

        public Dictionary<int, TmClassAnalog> TmAnalogsClasses { get; } = new Dictionary<int, TmClassAnalog>();

        public Dictionary<Guid, Models.Events.EventTag> EventTags { get; } = new Dictionary<Guid, Models.Events.EventTag>();

        #endregion

        #region Initialization

        public Infrastructure(
            IAppTimers appTimers,
            IAlertsBroker alertsBroker,
            ISoundService soundService,
            ILoginService loginService,
            IOikHttpApi api,
            IMqttClient mqttClient,
            IJsInterop jsInterop,
            IEventBus eventBus,
            IServerService serverService,
            SecurityConfig securityConfig
        )
        {
            _appTimers = appTimers;
            _alertsBroker = alertsBroker;
            _soundService = soundService;
            _loginService = loginService;
            _api = api;
            _mqttClient = mqttClient;
            _jsInterop = jsInterop;
            _eventBus = eventBus;
            _serverService = serverService;
            _securityConfig = securityConfig;
        }

        public async Task Start(bool isStandaloneLayout)
        {
            // The subscription comes before the try block, so it stays in place even if loading
            // fails; DisposeAsync removes it.
            _eventBus.Subscribe<AuthorizationProblemEvent>(HandleAuthorizationProblem);

            IsReady = false;
            IsProblem = false;
            try
            {
                // Data must load first, because the CanUser check below reads User, which would
                // otherwise still be the empty default.
                await LoadDataContext();

                _appTimers.Start();
                // The alerts broker runs only in the normal layout and only for users who pass the
                // GetAlertStatus check; for example, an anonymous user passes because that
                // permission falls to the default branch of CanUser.
                if (!isStandaloneLayout && CanUser(UserPermissions.GetAlertStatus))
                    _alertsBroker.Start();
                _serverService.Start();
                await _mqttClient.Start();
                IsReady = true;
            }
            catch (Exception ex)
            {
                // Any failure in loading or in starting a service ends here, so IsReady stays
                // false and IsProblem is set. Services already started by then are not stopped.
                Log.Error(ex, Resources.Localization.L.MainLayout_InfrastructureExceptionMessage, ex.Message);
                IsProblem = true;
            }
        }

        /// <summary>
        /// Command-type permissions need all of the following: a named user, a security config that
        /// forbids anonymous access and allows commands, and the permission bit on the user.
        /// Telecontrol also needs AllowTelecontrol. Every other permission is granted to anonymous
        /// users, and to named users only when they hold the flag.
        /// </summary>
        public bool CanUser(UserPermissions permission)
        {
            switch (permission)
            {
                case UserPermissions.SendCommand:
                case UserPermissions.ToggleAutQuitl:
                case UserPermissions.SetManualValue:
                case UserPermissions.ChangeTapNeutral:
                    // When _securityConfig is null, the null-conditional compare gives null ==
                    // false, which is false, so the check stops there and returns false before the
                    // unguarded _securityConfig members are read.
                    return !User.IsAnonymous && _securityConfig?.AllowAnonymous == false && _securityConfig.AllowCommands && User.Permissions.HasFlag(permission);
                case UserPermissions.Telecontrol:
                    return !User.IsAnonymous && _securityConfig?.AllowAnonymous == false && _securityConfig.AllowCommands && _securityConfig.AllowTelecontrol && User.Permissions.HasFlag(permission); 
                default:
                    // HasFlag is true only if every bit of permission is set in User.Permissions;
                    // for a named user with no flags set this returns false.
                    return User.IsAnonymous || User.Permissions.HasFlag(permission);
            }
        }

        /// <summary>
        /// An authorization failure reported anywhere on the bus logs the user out.
        /// </summary>
        private void HandleAuthorizationProblem(AuthorizationProblemEvent _)
        {
            _loginService.Logout();
        }

        public async ValueTask DisposeAsync()
        {
            // Cleared first, so readers stop treating the infrastructure as usable while teardown
            // is under way.
            IsReady = false;

            // This runs while the event bus subscription is still active, so the
            // PageContextEvent(null) messages from the setters still go out.
            ClearPageContexts();

            _appTimers.Dispose();
            _alertsBroker.Dispose();
            _soundService.Dispose();

            _serverService.Dispose();

            await _mqttClient.DisposeAsync();

            // Unsubscribing last keeps logout on authorization errors working until the services
            // have been torn down.
            _eventBus.Unsubscribe<AuthorizationProblemEvent>(HandleAuthorizationProblem);
        }

        private async Task LoadDataContext()
        {
            // The ten requests run one after another. State is assigned only after they all
            // succeed, so a failed request leaves the earlier User and settings in place.
            var user = await _api.GetUserInfo();
            var globalSettings = await _api.GetGlobalSettings();
            var userSettings = await _api.GetUserSettings();
            var gridSettings = await _api.GetGridSettings();
            var schemeCustomizations = await _api.GetSchemeCustomizations();
            var appConfig = await _api.GetAppConfig();
            var placardTypes = await _api.GetPlacardTypes();
            var statusesClasses = await _api.GetTmStatusClasses();
            var analogsClasses = await _api.GetTmAnalogClasses();
            var eventTags = await _api.GetEventTags();

            User = user;
            GlobalSettings = globalSettings;
            UserSettings = userSettings;
            // Scheme settings are derived from the global settings together with the
            // customizations; they are not taken directly from the API.
            SchemeSettings = SchemeSettings.Create(globalSettings, schemeCustomizations);
            AppConfig = appConfig;
            GridSettings = gridSettings;

            // Each cache is cleared before the new dictionary is built. A duplicate Id makes
            // ToDictionary throw at that point, which leaves this cache empty and sends the
            // exception to Start.
            PlacardTypes.Clear();
            PlacardTypes.AddRange(placardTypes.ToDictionary(t => t.Id, t => t));

            TmStatusesClasses.Clear();
            TmStatusesClasses.AddRange(statusesClasses.ToDictionary(cl => cl.Id, cl => cl));

            TmAnalogsClasses.Clear();
            TmAnalogsClasses.AddRange(analogsClasses.ToDictionary(cl => cl.Id, cl => cl));

            EventTags.Clear();
            EventTags.AddRange(eventTags.ToDictionary(t => t.Id, t => t));

            // The settings are applied only after all properties are set, because it reads
            // UserSettings and GlobalSettings rather than the local variables.
            UpdateGuiWithSettings();
        }

        private void UpdateGuiWithSettings()
        {
            SetTheme(UserSettings.ThemeId);
            SetGridFontFamily(UserSettings.GridFontFamily);
            // Both sound flags are inverted settings: UseSound false disables sound, and
            // IsSoundSuspensionDisabled true forbids suspending it.
            _soundService.IsDisabled = !UserSettings.UseSound;
            _soundService.CanSuspend = !GlobalSettings.IsSoundSuspensionDisabled;
            switch (GlobalSettings.SchemeFont)
            {
                case SettingsSchemeFont.Roboto:
                    FontUtil.SetupDefaultFont("Roboto");
                    break;
                case SettingsSchemeFont.ArialNarrow:
                    FontUtil.SetupDefaultFont("ArialNarrow");
                    break;
                case SettingsSchemeFont.ModusDefault:
                // ModusDefault and any unlisted enum value both fall through to Arial.
                default:
                    FontUtil.SetupDefaultFont("Arial");
                    break;
            }
        }

        private void SetTheme(SettingsTheme themeId)
        {
            // When IsValid rejects the stored theme, Light is used instead, so the JS side always
            // gets a theme.
            if (!themeId.IsValid())
                themeId = SettingsTheme.Light;

            _jsInterop.SetTheme(themeId);
        }

        private void SetGridFontFamily(SettingsGridFontFamily fontFamily)
        {
            _jsInterop.SetGridFontFamily(fontFamily);
        }

        #endregion

        #region UI

        public void ShowToast(string text)
        {
            // The boolean marks the toast as an error; ShowToastError passes true.
            _eventBus.Publish(new ToastEvent(text, false));
        }

        public void ShowToastError(string text)
        {
            _eventBus.Publish(new ToastEvent(text, true));
        }

        public void OpenDocumentInOverview(Guid docId, Models.Documents.DocumentType docType)
        {
            _eventBus.Publish(new DocumentDialogModel(docType, docId));
        }

        public void OpenComponentInOverview(Type componentType)
        {
            // Opens the component without parameters; the second argument is always null here.
            _eventBus.Publish(new ComponentDialogModel(componentType, null));
        }

        /// <summary>
        /// The synchronous Alert, Confirm and Prompt go straight to JS interop; the async variants
        /// below show a dialog through the event bus.
        /// </summary>
        public void Alert(string content)
        {
            _jsInterop.Alert(content);
        }

        public async Task AlertAsync(AlertDialogModel model)
        {
            // PublishAndWait completes only after the handler has processed the model, so the
            // async dialogs can read results from the same instance they passed in.
            await _eventBus.PublishAndWait(model);
        }

        public bool Confirm(string content)
        {
            return _jsInterop.Confirm(content);
        }

        public async Task<bool> ConfirmAsync(ConfirmDialogModel model)
        {
            await _eventBus.PublishAndWait(model);
            // The answer is read from the model after the wait, so it is whatever the dialog
            // handler wrote back into it.
            return model.IsConfirmed;
        }

        public async Task<(bool confirmed, bool extraValue)> ConfirmWithExtraToggleAsync(ConfirmDialogModel model)
        {
            await _eventBus.PublishAndWait(model);
            return (model.IsConfirmed, model.ExtraToggleValue);
        }

        public string Prompt(string content, string defaultValue = "")
        {
            return _jsInterop.Prompt(content, defaultValue);
        }

        public async Task<(bool confirmed, string value)> PromptAsync(PromptDialogModel model)
        {
            await _eventBus.PublishAndWait(model);
            return (model.IsConfirmed, model.Value);
        }

        public async Task<(bool, DateTime)> PromptAsync(PromptDateTimeDialogModel model)
        {
            await _eventBus.PublishAndWait(model);
            // This is the date-time overload of PromptAsync, chosen by the model type; it returns
            // the confirmation flag and the chosen DateTime.
            return (model.IsConfirmed, model.Value);
        }

        public async Task<(bool confirmed, string value, bool extraValue)> PromptWithExtraToggleAsync(PromptDialogModel model)
        {
            await _eventBus.PublishAndWait(model);
            return (model.IsConfirmed, model.Value, model.ExtraToggleValue);
        }

        public async Task<(bool, int)> SelectAsync(SelectDialogModel model)
        {
            await _eventBus.PublishAndWait(model);
            // SelectedIdx is returned together with the flag; read it only when the first item is
            // true.
            return (model.IsConfirmed, model.SelectedIdx);
        }

        #endregion

        /// <summary>
        /// Each page context setter stores the value and then always publishes a PageContextEvent,
        /// even when the value is null or has not changed. Subscribers learn of changes from these
        /// events, not by polling.
        /// </summary>
        public SchemeContext? SchemeContext
        {
            get => _schemeContext;
            set
            {
                _schemeContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private SchemeContext? _schemeContext;

        public CimSchemeContext? CimSchemeContext
        {
            get => _cimSchemeContext;
            set
            {
                _cimSchemeContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private CimSchemeContext? _cimSchemeContext;

        public SvgContext? SvgContext
        {
            get => _svgContext;
            set
            {
                _svgContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private SvgContext? _svgContext;

        public PdfContext? PdfContext
        {
            get => _pdfContext;
            set
            {
                _pdfContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private PdfContext? _pdfContext;

        public ExcelDashboardContext? ExcelDashboardContext
        {
            get => _excelDashboardContext;
            set
            {
                _excelDashboardContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private ExcelDashboardContext? _excelDashboardContext;

        public EventsArchiveContext? EventsArchiveContext
        {
            get => _eventsArchiveContext;
            set
            {
                _eventsArchiveContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private EventsArchiveContext? _eventsArchiveContext;
        public ReportContext? ReportContext
        {
            get => _reportContext;
            set
            {
                _reportContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private ReportContext? _reportContext;

        public TmTagListsContext? TmTagListsContext
        {
            get => _tmTagListsContext;
            set
            {
                _tmTagListsContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private TmTagListsContext? _tmTagListsContext;

        public DocumentCatalogContext? DocumentCatalogContext
        {
            get => _documentCatalogContext;
            set
            {
                _documentCatalogContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private DocumentCatalogContext? _documentCatalogContext;

        /// <summary>
        /// The status and analog lookups share the TmLookupContext type, so the property name is
        /// what tells them apart.
        /// </summary>
        public TmLookupContext? TmStatusLookupContext
        {
            get => _tmStatusLookupContext;
            set
            {
                _tmStatusLookupContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private TmLookupContext? _tmStatusLookupContext;

        public TmLookupContext? TmAnalogLookupContext
        {
            get => _tmAnalogLookupContext;
            set
            {
                _tmAnalogLookupContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private TmLookupContext? _tmAnalogLookupContext;

        public TmTreeContext? TmTreeContext
        {
            get => _tmTreeContext;
            set
            {
                _tmTreeContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private TmTreeContext? _tmTreeContext;

        public ChartContext? ChartContext
        {
            get => _chartContext;
            set
            {
                _chartContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private ChartContext? _chartContext;

        public AlertsMonitorContext? AlertsMonitorContext
        {
            get => _alertsMonitorContext;
            set
            {
                _alertsMonitorContext = value;
                _eventBus.Publish(new PageContextEvent(value));
            }
        }
        private AlertsMonitorContext? _alertsMonitorContext;

        /// <summary>
        /// Assigning through the properties, not the fields, makes each cleared context publish a
        /// PageContextEvent with null. Only the properties listed here are reset.
        /// </summary>
        private void ClearPageContexts()
        {
            SchemeContext = null;
            SvgContext = null;
            PdfContext = null;
            EventsArchiveContext = null;
            ReportContext = null;
            TmTagListsContext = null;
            DocumentCatalogContext = null;
            TmStatusLookupContext = null;
            TmAnalogLookupContext = null;
            TmTreeContext = null;
        }
    }
}
