/*
 * Declares what every page reaches through one shared object: readiness flags, the signed-in user
 * with a permission check, and global, user, scheme and grid settings. It also holds lookup tables
 * keyed by class id, type id or Guid, layout sizes, dialog and toast helpers, and one settable
 * context per page kind. Start takes whether the layout is standalone. The page contexts are
 * nullable and settable, so a page must handle finding its context null.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

/// <summary>
/// What the pages share: the signed-in user, settings and cached lookups, the page contexts, and the
/// dialogs and toasts the layout shows.
/// </summary>
public interface IInfrastructure
{
    bool IsReady { get; }
    bool IsProblem { get; }
    int GridVisibleHeight { get; set; }
    int WindowWidth { get; set; }
    UserInfo User { get; }
    GlobalSettingsDto GlobalSettings { get; }
    UserSettingsDto UserSettings { get; }
    SchemeSettings SchemeSettings { get; }
    AppConfig AppConfig { get; }
    GridSettings GridSettings { get; }
    Dictionary<int, TmPlacardType> PlacardTypes { get; }
    Dictionary<int, TmClassStatus> TmStatusesClasses { get; }
    Dictionary<int, TmClassAnalog> TmAnalogsClasses { get; }
    Dictionary<Guid, EventTag> EventTags { get; }

    /// <summary>
    /// The flag says whether the layout is the standalone one.
    /// </summary>
    Task Start(bool isStandaloneLayout);
    bool CanUser(UserPermissions permission);
    ValueTask DisposeAsync();

    void ShowToast(string text);
    void ShowToastError(string text);
    void OpenDocumentInOverview(Guid docId, Models.Documents.DocumentType docType);
    void OpenComponentInOverview(Type componentType);
    void Alert(string content);
    Task AlertAsync(AlertDialogModel model);
    /// <summary>
    /// The synchronous Alert, Confirm and Prompt have the same signatures as IJsInterop's browser
    /// functions. The async variants take dialog models and return a confirmation flag with the
    /// entered or chosen value.
    /// </summary>
    bool Confirm(string content);
    Task<bool> ConfirmAsync(ConfirmDialogModel model);
    Task<(bool confirmed, bool extraValue)> ConfirmWithExtraToggleAsync(ConfirmDialogModel model);
    string Prompt(string content, string defaultValue = "");
    Task<(bool confirmed, string value)> PromptAsync(PromptDialogModel model);
    /// <summary>
    /// This overload is chosen by the model's type and returns a date instead of a string.
    /// </summary>
    Task<(bool, DateTime)> PromptAsync(PromptDateTimeDialogModel model);
    Task<(bool confirmed, string value, bool extraValue)> PromptWithExtraToggleAsync(PromptDialogModel model);
    Task<(bool, int)> SelectAsync(SelectDialogModel model);

    SchemeContext? SchemeContext { get; set; }
    CimSchemeContext? CimSchemeContext { get; set; }
    SvgContext? SvgContext { get; set; }
    PdfContext? PdfContext { get; set; }
    ExcelDashboardContext? ExcelDashboardContext { get; set; }
    EventsArchiveContext? EventsArchiveContext { get; set; }
    ReportContext? ReportContext { get; set; }
    TmTagListsContext? TmTagListsContext { get; set; }
    DocumentCatalogContext? DocumentCatalogContext { get; set; }
    /// <summary>
    /// Two slots of the same context type: one for the status lookup and one for the analog lookup.
    /// </summary>
    TmLookupContext? TmStatusLookupContext { get; set; }
    TmLookupContext? TmAnalogLookupContext { get; set; }
    TmTreeContext? TmTreeContext { get; set; }
    ChartContext? ChartContext { get; set; }
    AlertsMonitorContext? AlertsMonitorContext { get; set; }
}
