/*
 * Lists the glyphs the client can name. Each member is tied to a kebab-case text key through a
 * System.ComponentModel Description attribute, and every key but the one on None shares the
 * "if-i-" prefix. No member has an explicit value, so the numbers follow declaration order. None
 * comes first, so it is 0 and is also the default value of the enum. Adding a member at the end
 * keeps every existing number. Inserting one in the middle shifts the number of each member after
 * it, while the Description keys stay unchanged.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Web.ClientX.Models;

public enum BelbenoGlyph
{
    /// <summary>
    /// None carries a blank key, unlike every other member, and it is what an unset glyph field
    /// holds.
    /// </summary>
    [Description("")]
    None,

    [Description("if-i-open-nearest-events")]
    OpenNearestEvents,

    [Description("if-i-convert")]
    Convert,

    [Description("if-i-open-menu")]
    OpenMenu,

    [Description("if-i-open-document-catalog")]
    OpenDocumentCatalog,

    [Description("if-i-undo")]
    Undo,

    [Description("if-i-apply")]
    Apply,

    [Description("if-i-refresh")]
    Refresh,

    [Description("if-i-open-calendar")]
    OpenCalendar,

    [Description("if-i-save")]
    Save,

    [Description("if-i-print")]
    Print,

    [Description("if-i-edit")]
    Edit,

    [Description("if-i-edit-content")]
    EditContent,

    [Description("if-i-delete")]
    Delete,

    [Description("if-i-close")]
    Close,

    [Description("if-i-share")]
    Share,

    [Description("if-i-open-chart")]
    OpenChart,

    [Description("if-i-copy-to-clipboard")]
    CopyToClipboard,

    [Description("if-i-paste-from-clipboard")]
    PasteFromClipboard,

    [Description("if-i-open-placards")]
    OpenPlacards,

    [Description("if-i-add-placard")]
    AddPlacard,

    [Description("if-i-remove-placard")]
    RemovePlacard,

    [Description("if-i-start-process")]
    StartProcess,

    [Description("if-i-open-scheme")]
    OpenScheme,

    [Description("if-i-move-tab-to-window")]
    MoveTabToWindow,

    [Description("if-i-move-window-to-tab")]
    MoveWindowToTab,

    [Description("if-i-open-windows")]
    OpenWindows,

    [Description("if-i-search")]
    Search,

    [Description("if-i-export")]
    Export,

    [Description("if-i-bind")]
    Bind,

    [Description("if-i-open-alarms")]
    OpenAlarms,

    [Description("if-i-condition-true")]
    ConditionTrue,

    [Description("if-i-condition-false")]
    ConditionFalse,

    [Description("if-i-open-in-new-tab")]
    OpenInNewTab,

    [Description("if-i-open-in-unique-tab")]
    OpenInUniqueTab,

    [Description("if-i-ack")]
    Ack,

    /// <summary>
    /// Add and Plus are separate members with separate keys, so choosing one over the other changes
    /// which key is produced.
    /// </summary>
    [Description("if-i-add")]
    Add,

    [Description("if-i-plus")]
    Plus,

    [Description("if-i-clear-filter")]
    ClearFilter,

    [Description("if-i-filter")]
    Filter,

    [Description("if-i-download")]
    Download,

    [Description("if-i-upload")]
    Upload,

    [Description("if-i-open-settings")]
    OpenSettings,

    [Description("if-i-open-tech-parameters")]
    OpenTechParameters,

    [Description("if-i-teleregulate")]
    Teleregulate,

    [Description("if-i-telecontrol")]
    Telecontrol,

    [Description("if-i-switch-status")]
    SwitchStatus,

    [Description("if-i-open-report")]
    OpenReport,

    [Description("if-i-add-template")]
    AddTemplate,

    [Description("if-i-play-sound")]
    PlaySound,

    [Description("if-i-highlight")]
    Highlight,

    [Description("if-i-highlight-similar")]
    HighlightSimilar,

    [Description("if-i-open-events-archive")]
    OpenEventsArchive,

    [Description("if-i-toggle-full-window")]
    ToggleFullWindow,

    [Description("if-i-lock")]
    Lock,

    /// <summary>
    /// Minus is declared well after Plus, so its number is not adjacent to Plus. Code must not rely
    /// on the two being paired numerically.
    /// </summary>
    [Description("if-i-minus")]
    Minus,

    [Description("if-i-arrow-right")]
    ArrowRight,

    [Description("if-i-arrow-left")]
    ArrowLeft,

    [Description("if-i-arrow-up")]
    ArrowUp,

    [Description("if-i-arrow-down")]
    ArrowDown,

    [Description("if-i-preview")]
    Preview,

    [Description("if-i-open-pages")]
    OpenPages,

    [Description("if-i-open-zoom-menu")]
    OpenZoomMenu,

    [Description("if-i-zoom-up")]
    ZoomUp,

    [Description("if-i-zoom-down")]
    ZoomDown,

    /// <summary>
    /// Zoom1 maps to the key ending in "-1". The digit is part of the key text, not a numeric
    /// value.
    /// </summary>
    [Description("if-i-zoom-1")]
    Zoom1,

    [Description("if-i-fit-to-width")]
    FitToWidth,

    [Description("if-i-fit-to-height")]
    FitToHeight,

    [Description("if-i-fit-to-window")]
    FitToWindow,

    /// <summary>
    /// OpenTable is the last member and so has the highest number. A new glyph appended after it
    /// keeps all existing numbers stable.
    /// </summary>
    [Description("if-i-open-table")]
    OpenTable

}
