/*
 * Blazor page that loads one scheme document, draws it with SkiaSharp on a main, a control and a
 * navigator canvas, and keeps its telemetry, topology and placards current. OnParametersSetAsync
 * fetches the document and builds a Scene in a local variable, then fills its bindings, tag info,
 * named sets, values, topology and placards. Only then is it published in _scene, and
 * StartUpdateServices begins three PeriodicTimer loops and two event bus subscriptions. Pointer
 * input on the control canvas either pans and zooms through the X, Y and Scale setters, which
 * redraw every canvas, or acts on the element under the cursor through bindings, context menus and
 * dialogs. BuildRenderTree renders those dialogs from visibility flags. Retro mode and placard pan
 * mode stop live updates, and CleanupCurrentState stops timers, removes subscriptions, deletes the
 * server-side sets and disposes the scene.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using SkiaSharp;
using SkiaSharp.Views.Blazor;
using System.Text;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme;

/// <summary>
/// All page state lives in fields of this one component. The loaded scheme is held in _scene, which
/// stays null until loading finishes, so most handlers below check it before use.
/// </summary>
[Authorize]
public class Scheme : OikPage, IDisposable
{
    // General propertes

    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;

    /// <summary>
    /// Passed to the Scene constructor as the page index. It is compared with _previousPageId, so
    /// switching pages of the same document reloads everything.
    /// </summary>
    [Parameter]
    public int? PageId { get; set; }

    /// <summary>
    /// Used in every API call that fetches the scheme's info, content, bindings, placards and
    /// script. It is also stored in the saved context and compared against it at startup.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Guid DocId { get; set; } = Guid.Empty;
    /// <summary>
    /// These hold the parameters of the scene that is currently loaded. OnParametersSetAsync
    /// compares against them and reloads only on a difference.
    /// </summary>
    private Guid _previousDocId = Guid.Empty;
    private int? _previousPageId;
    /// <summary>
    /// Filled during loading and used as the canvas id suffix, the tooltip id and the key for every
    /// JsInterop call, so it must be set before the canvases first render.
    /// </summary>
    private string _randomIdForJsInterop = string.Empty;
    /// <summary>
    /// Copied from the scene after loading and passed to SchemePagesMenu. It is kept as a separate
    /// list so the menu does not depend on _scene.
    /// </summary>
    private readonly List<string> _pagesNames = new();

    private string _docName = string.Empty;
    /// <summary>
    /// Starts true, so BuildRenderTree shows only the busy indicator until the first load
    /// completes. A load that throws leaves it true.
    /// </summary>
    private bool _isBusy = true;
    private string _busyContent = string.Empty;
    /// <summary>
    /// Blocks element clicks and the element context menu in overview and retro mode. Panning,
    /// zooming and tooltips are not checked against it.
    /// </summary>
    private bool AreMouseActionsDisabled => IsOverview || _isRetroMode;

    /// <summary>
    /// Rebuilt from scratch on each right-click and bound as the Data of the element context menu,
    /// so the menu always shows items for the element just hit.
    /// </summary>
    private readonly List<ContextMenuItem> _contextMenuItems = new(); 
    /// <summary>
    /// Captured by RenderContextMenu on render. It is null before the first render, hence the
    /// null-conditional call when showing it.
    /// </summary>
    private Telerik.Blazor.Components.TelerikContextMenu<ContextMenuItem>? _contextMenu;

    // Viewport

    [Inject]
    private IOikHttpApi Api { get; set; } = null!;

    /// <summary>
    /// Performs the tag operations the context menu offers: manual switching, backdating,
    /// acknowledging and manual analog values.
    /// </summary>
    [Inject]
    private ITmService TmService { get; set; } = null!;

    [Inject]
    private INavService NavService { get; set; } = null!;

    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    /// <summary>
    /// Used by the copy items of the element context menu.
    /// </summary>
    [Inject]
    private IClipboardService Clipboard { get; set; } = null!;

    /// <summary>
    /// Validates, removes and repositions placards for elements.
    /// </summary>
    [Inject]
    private IPlacardsService PlacardsService { get; set; } = null!;

    /// <summary>
    /// Every call passes _randomIdForJsInterop, so it reaches only this page's canvas and tooltip.
    /// </summary>
    [Inject]
    private IJsInterop JsInterop { get; set; } = null!;

    /// <summary>
    /// Horizontal offset of the scene on the canvas. It changes one to one with pointer movement in
    /// pixels, because HandlePointerMoved adds raw offset deltas to it.
    /// </summary>
    private float X
    {
        get => _x;
        set
        {
            // Skipping equal values avoids a redraw of all three canvases when a computation lands
            // on the same offset.
            if (_x.Equals(value)) return;
            _x = value;
            InvalidateCanvas();
        }
    }

    /// <summary>
    /// Vertical counterpart of X, with the same pixel units and the same skip on equal values.
    /// </summary>
    private float Y
    {
        get => _y;
        set
        {
            if (_y.Equals(value)) return;
            _y = value;
            InvalidateCanvas();
        }
    }

    /// <summary>
    /// Unlike X and Y, a scale change is also pushed to the scene before the redraw, so anything
    /// the scene derives from scale is current when it paints.
    /// </summary>
    private float Scale
    {
        get => _scale;
        set
        {
            if (_scale.Equals(value)) return;
            _scale = value;
            _scene?.NotifyOfSchemeScaleChanged(value);
            InvalidateCanvas();
        }
    }

    /// <summary>
    /// The element shown as highlighted. Comparison is by reference, and setting null clears the
    /// highlight because null is passed on to the scene.
    /// </summary>
    private Element? LastSelectedElement
    {
        get => _lastSelectedElement;
        set
        {
            if (_lastSelectedElement == value) return;
            _lastSelectedElement = value;
            _scene?.SetElementToHighlight(_lastSelectedElement);
            InvalidateCanvas();
        }
    }

    private Element? _lastSelectedElement;

    /// <summary>
    /// Last pointer position in control-canvas offsets, or -1 before any move. The tooltip timer
    /// hit-tests at this position when it fires.
    /// </summary>
    private float _viewMouseX = -1f;
    private float _viewMouseY = -1f;
    /// <summary>
    /// Position where the left button went down. A value of -1 means no press is in progress, and
    /// HandlePointerMoved pans only while it is not negative.
    /// </summary>
    private float _viewDragX = -1f;
    private float _viewDragY = -1f;

    /// <summary>
    /// Backing fields for the viewport. At a scale of 1 with X and Y at 0 the scene's origin sits
    /// at the canvas's top-left corner.
    /// </summary>
    private float _x;
    private float _y;
    private float _scale = 1.0f;
    private const float ScaleStep = 1.2f; // Corresponds to Ctrl+' in Belbeno
    private const float MoveStep = 20;

    /// <summary>
    /// Mode buttons offered on the bottom-left panel. It is empty for overview pages and scenes
    /// without a level, and the panel is then not rendered.
    /// </summary>
    private readonly List<SchemeBindingsMode> _bindingsModes = new();
    private SchemeBindingsMode _selectedBindingsMode = SchemeBindingsMode.None;
    /// <summary>
    /// The chosen mode is pushed to the scene for drawing and passed to the bindings dialog.
    /// PortableGround also lets a plain click add a ground placard in HandlePointerUp.
    /// </summary>
    private SchemeBindingsMode SelectedBindingsMode
    {
        get => _selectedBindingsMode;
        set
        {
            if (_selectedBindingsMode == value) return;
            _selectedBindingsMode = value;
            if (_scene != null) _scene.BindingsMode = _selectedBindingsMode;
            InvalidateCanvas();
        }
    }

    /// <summary>
    /// Result of the latest topology trace request only, because RequestTopologyTrace clears it
    /// before asking. It is handed to the SchemeTopologyTrace panel.
    /// </summary>
    private readonly List<CimEquipmentTrace> _topologyTraces = new();
    /// <summary>
    /// Tells the trace panel which kind of trace it is showing. It is reset to the default value
    /// when a request fails.
    /// </summary>
    private TmTopologyTraceType _topologyTraceType;

    /// <summary>
    /// Each Run...Timer loop stores its timer here, so StopUpdateServices can dispose it and end
    /// the loop.
    /// </summary>
    private PeriodicTimer? _mainUpdateTimer;
    private PeriodicTimer? _extraUpdateTimer;
    private PeriodicTimer? _scriptTickTimer;

    /// <summary>
    /// Defaults. The main interval is replaced at load from user settings or a scene override, the
    /// script tick only by a positive scene override, and the extra interval stays one minute.
    /// </summary>
    private TimeSpan _mainUpdateInterval = TimeSpan.FromSeconds(1);
    private TimeSpan _extraUpdateInterval = TimeSpan.FromMinutes(1);
    private TimeSpan _scriptTickInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Telemetry info is refreshed every Required ticks of the extra timer, and Current counts
    /// ticks toward that. Required of 0 disables the refresh.
    /// </summary>
    private int _extraUpdateTelemetryInfoTicksRequired = 0;
    private int _extraUpdateTelemetryInfoCurrentTick = 0;

    /// <summary>
    /// Names of the server-side named sets for statuses, analogs and accumulators. An empty name
    /// means no set exists for that tag type.
    /// </summary>
    private string _tmStatusesNamedSet = string.Empty;
    private string _tmAnalogsNamedSet = string.Empty;
    private string _tmAccumsNamedSet = string.Empty;

    /// <summary>
    /// Set by the scene's change events and consumed after timer ticks, so a burst of changes
    /// between ticks causes one redraw.
    /// </summary>
    private bool _sceneTelemetryChanged;
    private bool _sceneTopologyChanged;

    /// <summary>
    /// Default position and scale for the scheme, used by the default startup location. When it is
    /// null the view falls back to 0,0 at scale 1.
    /// </summary>
    private SchemeExtraInfo? _schemeExtraInfo;

    // Retro mode
    private bool _isRetroMode;
    /// <summary>
    /// Initial retro time is the moment the component was created, with seconds and milliseconds
    /// stripped. SchemeRetroFilter edits it.
    /// </summary>
    private DateTime _retroModeTime = DateTime.Now.StripSeconds().StripMilliSeconds();

    // Script
    private bool _isScriptLogAllowed;
    /// <summary>
    /// Set when the script changes an element property, so the next tick redraws even without a
    /// telemetry change.
    /// </summary>
    private bool _scriptPropertyChanged;

    // Search
    private List<SearchResult> SearchResults { get; } = new();
    /// <summary>
    /// Passed to SchemeSearch as CurrentIndex and reset to 0 whenever new results arrive.
    /// </summary>
    private int CurrentSearchResultIndex { get; set; }

    // ToolTip
    private float _tooltipMouseX = -1f;
    /// <summary>
    /// Client coordinates of the last move, which the tooltip timer will use. They are copied to
    /// _tooltipX and _tooltipY only when a tooltip opens, so an open tooltip stays put.
    /// </summary>
    private float _tooltipMouseY = -1f;
    private float _tooltipX = -1f;
    private float _tooltipY = -1f;
    /// <summary>
    /// Delay in milliseconds between the pointer coming to rest and the tooltip showing.
    /// </summary>
    private const int ToolTipTimeout = 1000;
    /// <summary>
    /// Created at the end of loading without a due time and disposed in CleanupCurrentState.
    /// HandlePointerMovedToolTip arms it and ElementToolTipTick runs when it fires.
    /// </summary>
    private System.Threading.Timer? _elementToolTipTimer;
    /// <summary>
    /// Element whose tooltip is open, or null when none is open. It is passed to
    /// SchemeTooltipDialog as the Element to show.
    /// </summary>
    private Element? _elementToolTip;

    #region Canvas Border Events

    /// <summary>
    /// menuX and menuY are client coordinates used to place the menu, while canvasX and canvasY are
    /// canvas offsets used to hit-test. A right-click also selects and highlights the element under
    /// the cursor.
    /// </summary>
    private void OpenCanvasContextMenu(float menuX, float menuY, float canvasX, float canvasY)
    {
        CloseCanvasToolTip();
        if (AreMouseActionsDisabled) return;

        // Cleared before any early return, so a stale menu from an earlier element can never be
        // shown.
        _contextMenuItems.Clear();
        LastSelectedElement = FindSelectedElement(canvasX, canvasY);
        if (LastSelectedElement == null) return;

        BuildContextMenuForElement(LastSelectedElement);
        if (_contextMenuItems.Count == 0) return;

        _contextMenu?.ShowAsync(menuX + 5, menuY + 5); // Padding for positioning the drop downs
    }

    /// <summary>
    /// Only the first main tag found decides the menu, in the order status, analog, accumulator. An
    /// element with both a status and an analog gets the status menu.
    /// </summary>
    private void BuildContextMenuForElement(Element element)
    {
        if (element.MainTmStatus != null)
        {
            BuildContextMenuForElementWithTmStatus(element);
            return;
        }

        if (element.MainTmAnalog != null)
        {
            BuildContextMenuForElementWithTmAnalog(element);
            return;
        }

        if (element.MainTmAccum != null)
        {
            BuildContextMenuForElementWithTmAccum(element);
            return;
        }

        BuildContextMenuForSimpleElement(element);
    }

    /// <summary>
    /// Items lacking a permission are still added but disabled, so the user sees the action exists.
    /// Only the backdate item is left out entirely when its setting is off.
    /// </summary>
    private void BuildContextMenuForElementWithTmStatus(Element element)
    {
        if (element.MainTmStatus == null) return;

        // Telecontrol needs both a tag that supports it and the control execution permission.
        AddContextMenuItem(TelecontrolCommand, element.MainTmStatus, L.SchemeSvg__ContextMenu_Telecontrol, BelbenoGlyph.Telecontrol,
            element.MainTmStatus.HasTelecontrol && Infrastructure.CanUser(UserPermissions.TmTagControlExecution));

        AddContextMenuItem(SwitchStatusManuallyCommand, element, L.SchemeSvg__ContextMenu_SwitchStatusManually, BelbenoGlyph.SwitchStatus,
            Infrastructure.CanUser(UserPermissions.TmTagManualSet));

        if (Infrastructure.SchemeSettings.IsSetTmTagBackdateVisible)
        {
            AddContextMenuItem(SetStatusBackdateManuallyCommand, element.MainTmStatus, L.SchemeSvg__ContextMenu_SetStatusBackdateManually, BelbenoGlyph.SwitchStatus,
                Infrastructure.CanUser(UserPermissions.TmTagManualSet));
        }

        // Acknowledge is enabled only for an unacknowledged status and a user with the manual ack
        // permission.
        AddContextMenuItem(AckStatusCommand, element.MainTmStatus, L.SchemeSvg__ContextMenu_Ack, BelbenoGlyph.Ack,
            element.MainTmStatus.IsUnacked && Infrastructure.CanUser(UserPermissions.TmTagManualAck));

        AddContextMenuSeparator();

        // Viewing placards is always enabled, including for anonymous users, who can only view
        // them.
        AddContextMenuItem(OpenPlacardsCommand, element, L.SchemeSvg__ContextMenu_OpenPlacards, BelbenoGlyph.OpenPlacards,
            true);

        // Exactly one of Remove or Add is shown for ground placards, chosen by whether the element
        // already has one. The same applies to gap placards below.
        if (element.HasGroundPlacard)
        {
            AddContextMenuItem(RemoveGroundPlacardCommand, element, L.SchemeSvg__ContextMenu_RemoveGroundPlacard, BelbenoGlyph.RemovePlacard,
                !Infrastructure.User.IsAnonymous);
        }
        else
        {
            AddContextMenuItem(OpenAddGroundPlacardCommand, element, L.SchemeSvg__ContextMenu_AddGroundPlacard, BelbenoGlyph.AddPlacard,
                !Infrastructure.User.IsAnonymous);
        }

        if (element.HasGapPlacard)
        {
            AddContextMenuItem(RemoveGapPlacardCommand, element, L.SchemeSvg__ContextMenu_RemoveGapPlacard, BelbenoGlyph.RemovePlacard,
                !Infrastructure.User.IsAnonymous);
        }
        else
        {
            AddContextMenuItem(OpenAddGapPlacardCommand, element, L.SchemeSvg__ContextMenu_AddGapPlacard, BelbenoGlyph.AddPlacard,
                !Infrastructure.User.IsAnonymous);
        }

        AddContextMenuItem(OpenEventsArchiveCommand, element.MainTmStatus, L.SchemeSvg__ContextMenu_OpenEventsArchive, BelbenoGlyph.OpenEventsArchive,
            true);

        AddContextMenuItem(OpenReportCommand, element.MainTmStatus, L.SchemeSvg__ContextMenu_OpenReport, BelbenoGlyph.OpenReport,
            true);

        // Adds nothing unless the element's tob is initialized. Otherwise it brings its own
        // leading separator.
        AddContextMenuTopology(element);

        AddContextMenuSeparator();

        // The name and the address string are captured now, so copying later gives the values as
        // they were when the menu opened.
        AddContextMenuItem(CopyToClipboardCommand, element.MainTmStatus.Name, L.SchemeSvg__ContextMenu_CopyNameToClipboard, BelbenoGlyph.CopyToClipboard,
            true);

        AddContextMenuItem(CopyToClipboardCommand, element.MainTmStatus.TmAddr.ToString(), L.SchemeSvg__ContextMenu_CopyTmAddrToClipboard, BelbenoGlyph.CopyToClipboard,
            true);

        AddContextMenuSeparator();

        // Bindings always come last, and AddContextMenuBindings always ends with the Extra item.
        AddContextMenuBindings(element);
    }

    /// <summary>
    /// The analog menu has no placard or topology items. It adds alarms and a chart, and
    /// Teleregulate needs both teleregulation support on the tag and the control execution
    /// permission.
    /// </summary>
    private void BuildContextMenuForElementWithTmAnalog(Element element)
    {
        if (element.MainTmAnalog == null) return;

        AddContextMenuItem(TeleregulateCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_Teleregulate, BelbenoGlyph.Teleregulate,
            element.MainTmAnalog.HasTeleregulation && Infrastructure.CanUser(UserPermissions.TmTagControlExecution));

        AddContextMenuItem(SetAnalogManuallyCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_SetAnalogManually, BelbenoGlyph.EditContent,
            Infrastructure.CanUser(UserPermissions.TmAnalogManualSet));

        if (Infrastructure.SchemeSettings.IsSetTmTagBackdateVisible)
        {
            AddContextMenuItem(SetAnalogBackdateManuallyCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_SetAnalogBackdateManually, BelbenoGlyph.EditContent,
                Infrastructure.CanUser(UserPermissions.TmAnalogManualSet));
        }

        AddContextMenuSeparator();

        AddContextMenuItem(OpenTmAnalogAlarmsCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_OpenAlarms, BelbenoGlyph.OpenAlarms,
            true);

        AddContextMenuItem(OpenEventsArchiveCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_OpenEventsArchive, BelbenoGlyph.OpenEventsArchive,
            true);

        AddContextMenuItem(OpenChartCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_OpenChart, BelbenoGlyph.OpenChart,
            true);

        AddContextMenuItem(OpenReportCommand, element.MainTmAnalog, L.SchemeSvg__ContextMenu_OpenReport, BelbenoGlyph.OpenReport,
            true);

        AddContextMenuSeparator();

        AddContextMenuItem(CopyToClipboardCommand, element.MainTmAnalog.Name, L.SchemeSvg__ContextMenu_CopyNameToClipboard, BelbenoGlyph.CopyToClipboard,
            true);

        AddContextMenuItem(CopyToClipboardCommand, element.MainTmAnalog.TmAddr.ToString(), L.SchemeSvg__ContextMenu_CopyTmAddrToClipboard, BelbenoGlyph.CopyToClipboard,
            true);

        AddContextMenuSeparator();

        AddContextMenuBindings(element);
    }

    /// <summary>
    /// Accumulators offer only copying and bindings, with no control, manual or navigation items.
    /// </summary>
    private void BuildContextMenuForElementWithTmAccum(Element element)
    {
        if (element.MainTmAccum == null) return;

        AddContextMenuItem(CopyToClipboardCommand, element.MainTmAccum.Name, L.SchemeSvg__ContextMenu_CopyNameToClipboard, BelbenoGlyph.CopyToClipboard,
            true);

        AddContextMenuItem(CopyToClipboardCommand, element.MainTmAccum.TmAddr.ToString(), L.SchemeSvg__ContextMenu_CopyTmAddrToClipboard, BelbenoGlyph.CopyToClipboard,
            true);

        AddContextMenuSeparator();

        AddContextMenuBindings(element);
    }

    /// <summary>
    /// Used for elements without a main tag. It offers placards, topology and name copying, and the
    /// copy item appears only when DisplayName is not empty.
    /// </summary>
    private void BuildContextMenuForSimpleElement(Element element)
    {
        AddContextMenuItem(OpenPlacardsCommand, element, L.SchemeSvg__ContextMenu_OpenPlacards, BelbenoGlyph.OpenPlacards,
            true);

        if (element.HasGroundPlacard)
        {
            AddContextMenuItem(RemoveGroundPlacardCommand, element, L.SchemeSvg__ContextMenu_RemoveGroundPlacard, BelbenoGlyph.RemovePlacard,
                !Infrastructure.User.IsAnonymous);
        }
        else
        {
            AddContextMenuItem(OpenAddGroundPlacardCommand, element, L.SchemeSvg__ContextMenu_AddGroundPlacard, BelbenoGlyph.AddPlacard,
                !Infrastructure.User.IsAnonymous);
        }

        if (element.HasGapPlacard)
        {
            AddContextMenuItem(RemoveGapPlacardCommand, element, L.SchemeSvg__ContextMenu_RemoveGapPlacard, BelbenoGlyph.RemovePlacard,
                !Infrastructure.User.IsAnonymous);
        }
        else
        {
            AddContextMenuItem(OpenAddGapPlacardCommand, element, L.SchemeSvg__ContextMenu_AddGapPlacard, BelbenoGlyph.AddPlacard,
                !Infrastructure.User.IsAnonymous);
        }

        AddContextMenuTopology(element);

        AddContextMenuSeparator();

        if (!string.IsNullOrEmpty(element.DisplayName))
        {
            AddContextMenuItem(CopyToClipboardCommand, element.DisplayName, L.SchemeSvg__ContextMenu_CopyNameToClipboard, BelbenoGlyph.CopyToClipboard,
            true);
        }

        AddContextMenuBindings(element);
    }

    /// <summary>
    /// Voltaged elements get a voltage-source trace, grounded ones a ground-source trace, and any
    /// other state neither. The adjacent-section trace is offered for every initialized tob.
    /// </summary>
    private void AddContextMenuTopology(Element element)
    {
        if (element.Tob == null || !element.Tob.IsInit) return;

        AddContextMenuSeparator();
        switch (element.Tob.TopologyState)
        {
            case TmTopologyState.IsVoltaged:
                {
                    AddContextMenuItem(RequestTopologyVoltageTraceCommand, element, L.SchemeSvg__ContextMenu_RequestTopologyTraceVoltageSource, BelbenoGlyph.Highlight,
                        true);
                    break;
                }
            case TmTopologyState.IsGrounded:
                {
                    AddContextMenuItem(RequestTopologyGroundTraceCommand, element, L.SchemeSvg__ContextMenu_RequestTopologyTraceGroundSource, BelbenoGlyph.Highlight,
                        true);
                    break;
                }
        }
        AddContextMenuItem(RequestTopologyAdjacentSectionCommand, element, L.SchemeSvg__ContextMenu_RequestTopologyTraceAdjacentSection, BelbenoGlyph.Highlight,
            true);
    }

    /// <summary>
    /// Adds one entry per binding of a listed type, in the element's binding order, and ignores any
    /// other type. A missing binding name falls back to a default label.
    /// </summary>
    private void AddContextMenuBindings(Element element)
    {
        foreach (var binding in element.Bindings)
        {
            switch (binding.BindingType)
            {
                case TobBindingType.TmTagList:
                    {
                        // The binding value travels as a string parameter. OpenTmTagListCommand
                        // parses it as a Guid only when the item is clicked.
                        AddContextMenuItem(OpenTmTagListCommand, binding.Value, binding.Name ?? L.SchemeSvg__ContextMenu_TmTagList, SvgIcon.StarOutline,
                            true);
                        break;
                    }
                case TobBindingType.DocumentOperLock:
                    {
                        AddContextMenuItem(OpenDocumentInOverviewCommand, binding.Value, L.SchemeSvg__ContextMenu_OpenOperLockDocument, BelbenoGlyph.OpenInNewTab,
                            true);
                        break;
                    }
                case TobBindingType.DocumentGroundOperLock:
                    {
                        AddContextMenuItem(OpenDocumentInOverviewCommand, binding.Value, L.SchemeSvg__ContextMenu_OpenGroundOperLockDocument, BelbenoGlyph.OpenInNewTab,
                            true);
                        break;
                    }
                // One context-menu document binding yields three entries, which open it in this
                // tab, a new tab or the overview, each labelled with the binding name plus a
                // suffix.
                case TobBindingType.DocumentForContextMenu:
                    {
                        AddContextMenuItem(OpenDocumentInThisTabCommand, binding.Value, (binding.Name ?? L.SchemeSvg__ContextMenu_Document) + " - " + L.Common_InThisTab, BelbenoGlyph.OpenInNewTab,
                            true);
                        AddContextMenuItem(OpenDocumentInNewTabCommand, binding.Value, (binding.Name ?? L.SchemeSvg__ContextMenu_Document) + " - " + L.Common_InNewTab, BelbenoGlyph.OpenInNewTab,
                            true);
                        AddContextMenuItem(OpenDocumentInOverviewCommand, binding.Value, (binding.Name ?? L.SchemeSvg__ContextMenu_Document) + " - " + L.Common_InOverview, BelbenoGlyph.OpenWindows,
                            true);
                        break;
                    }
                case TobBindingType.ProcessForContextMenu:
                    {
                        AddContextMenuItem(StartProcessCommand, binding.Value, binding.Name ?? L.SchemeSvg__ContextMenu_StartProcess, BelbenoGlyph.StartProcess,
                            true);
                        break;
                    }
                case TobBindingType.CalcScriptForContextMenu:
                    {
                        AddContextMenuItem(InvokeScriptCommand, binding.Value, binding.Name ?? L.SchemeSvg__ContextMenu_InvokeScriptFunction, SvgIcon.FormulaFx,
                            true);
                        break;
                    }
            }
        }

        // Always appended, even without bindings. OpenBindings then shows a toast instead of an
        // empty dialog.
        AddContextMenuItem(OpenBindingsCommand, element, L.SchemeSvg__ContextMenu_Extra, BelbenoGlyph.OpenMenu,
                true);
    }

    /// <summary>
    /// The parameter is only checked for its type. The dialog is filled from LastSelectedElement,
    /// which the right-click that opened the menu has set.
    /// </summary>
    private void TelecontrolCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmStatus tmStatus)
        {
            OpenTmStatus();
        }
    }

    /// <summary>
    /// async void because menu items hold a plain Action&lt;object?&gt;, so the menu does not wait
    /// for the service call. The element's tob is passed along with the status.
    /// </summary>
    private async void SwitchStatusManuallyCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element && element.MainTmStatus is { } tmStatus)
        {
            await TmService.SwitchStatusManually(tmStatus, element.Tob);
        }
    }

    /// <summary>
    /// Opens the backdating flow through TmService for the status passed in as the item parameter.
    /// </summary>
    private async void SetStatusBackdateManuallyCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmStatus tmStatus)
        {
            await TmService.SetStatusBackdateManually(tmStatus);
        }
    }

    private async void AckStatusCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmStatus tmStatus)
        {
            await TmService.Ack(tmStatus);
        }
    }

    /// <summary>
    /// Like TelecontrolCommand, this checks only the parameter type and opens the analog dialog for
    /// LastSelectedElement.
    /// </summary>
    private void TeleregulateCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmAnalog)
        {
            OpenTmAnalog();
        }
    }

    /// <summary>
    /// Manual value entry goes through TmService for the analog passed in as the item parameter.
    /// </summary>
    private async void SetAnalogManuallyCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmAnalog tmAnalog)
        {
            await TmService.SetAnalogManually(tmAnalog);
        }
    }

    private async void SetAnalogBackdateManuallyCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmAnalog tmAnalog)
        {
            await TmService.SetAnalogBackdateManually(tmAnalog);
        }
    }

    private void OpenPlacardsCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            OpenPlacards(element);
        }
    }

    /// <summary>
    /// A ground placard dialog opens only after PlacardsService validates the element. A null
    /// parameter or a failed validation opens nothing.
    /// </summary>
    private async void OpenAddGroundPlacardCommand(object? parameter)
    {
        CloseCanvasToolTip();
        var element = parameter as Element;
        var isValid = element != null;
        if (isValid) isValid = await PlacardsService.ValidateGroundPlacardForElement(element!);
        if (isValid) OpenSpecificAddPlacard(element!, TmPlacardAction.Ground);
    }

    /// <summary>
    /// Unlike the ground variant, a gap placard dialog opens without prior validation.
    /// </summary>
    private void OpenAddGapPlacardCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            OpenSpecificAddPlacard(element, TmPlacardAction.Gap);
        }
    }

    /// <summary>
    /// Removes only the first ground placard found on the element. The awaited service call does
    /// its own work and the page redraws on a later refresh.
    /// </summary>
    private async void RemoveGroundPlacardCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            var elementPlacard = element.Placards.FirstOrDefault(x => x.Placard.IsGround);
            if (elementPlacard != null) await PlacardsService.RemovePlacard(element, elementPlacard.Placard);
        }
    }

    /// <summary>
    /// Gap counterpart of RemoveGroundPlacardCommand, again acting on the first matching placard
    /// only.
    /// </summary>
    private async void RemoveGapPlacardCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            var elementPlacard = element.Placards.FirstOrDefault(x => x.Placard.IsGap);
            if (elementPlacard != null) await PlacardsService.RemovePlacard(element, elementPlacard.Placard);
        }
    }

    /// <summary>
    /// The three trace commands differ only in the trace type they pass to RequestTopologyTrace.
    /// </summary>
    private async void RequestTopologyVoltageTraceCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            await RequestTopologyTrace(element, TmTopologyTraceType.VoltageSource);
        }
    }

    private async void RequestTopologyGroundTraceCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            await RequestTopologyTrace(element, TmTopologyTraceType.GroundSource);
        }
    }

    private async void RequestTopologyAdjacentSectionCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            await RequestTopologyTrace(element, TmTopologyTraceType.AdjacentSection);
        }
    }

    /// <summary>
    /// Opens the alarms dialog for the analog given as the item parameter rather than
    /// LastSelectedElement.
    /// </summary>
    private void OpenTmAnalogAlarmsCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmAnalog tmAnalog)
        {
            OpenTmAnalogAlarms(tmAnalog);
        }
    }

    /// <summary>
    /// Accepts any TmTag, so the status and analog menus share this handler.
    /// </summary>
    private void OpenEventsArchiveCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmTag tmTag)
        {
            NavService.OpenEventsArchive(tmTag.TmAddr);
        }
    }

    private void OpenReportCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmTag tmTag)
        {
            NavService.OpenReport(tmTag.TmAddr);
        }
    }

    private void OpenChartCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is TmTag tmTag)
        {
            NavService.OpenChart(tmTag.TmAddr);
        }
    }

    /// <summary>
    /// The parameter is the string captured when the menu was built, either a name or an address
    /// rendered with ToString.
    /// </summary>
    private async void CopyToClipboardCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string text)
        {
            await Clipboard.Copy(text);
        }
    }

    /// <summary>
    /// A value that is not a Guid shows its own error. A valid id that matches no list gets a
    /// different error from OpenTmTagList.
    /// </summary>
    private void OpenTmTagListCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string idString)
        {
            if (!Guid.TryParse(idString, out var id))
            {
                ShowToastError(L.Scheme_Error_InvalidTmTagListId);
                return;
            }
            OpenTmTagList(id);
        }
    }

    /// <summary>
    /// The binding value is passed to NavService as the document reference. The three document
    /// commands differ only in where it opens.
    /// </summary>
    private async void OpenDocumentInThisTabCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string uri)
        {
            await NavService.OpenDocumentInThisTab(uri);
        }
    }

    private async void OpenDocumentInNewTabCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string uri)
        {
            await NavService.OpenDocumentInNewTab(uri);
        }
    }

    private async void OpenDocumentInOverviewCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string uri)
        {
            await NavService.OpenDocumentInOverview(uri);
        }
    }

    /// <summary>
    /// The process string goes to StartProcess, which only opens http and https arguments.
    /// </summary>
    private void StartProcessCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string processInfo)
        {
            StartProcess(processInfo);
        }
    }

    /// <summary>
    /// The binding value names the script function to invoke on the scene.
    /// </summary>
    private void InvokeScriptCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is string functionInfo)
        {
            InvokeScriptFunction(functionInfo);
        }
    }

    /// <summary>
    /// Opens the bindings dialog for the element the menu was opened on, or a toast when it has
    /// none.
    /// </summary>
    private void OpenBindingsCommand(object? parameter)
    {
        CloseCanvasToolTip();
        if (parameter is Element element)
        {
            OpenBindings(element);
        }
    }

    /// <summary>
    /// Items without a command or parameter do nothing, so separators and parameterless entries are
    /// ignored here.
    /// </summary>
    private static void HandleContextMenuCommand(ContextMenuItem item)
    {
        if (item.CommandWithParameter == null || item.Parameter == null) return;
        item.CommandWithParameter.Invoke(item.Parameter);
    }

    /// <summary>
    /// The menu item stores a disabled flag, so isEnabled is negated when the item is created.
    /// </summary>
    private void AddContextMenuItem(Action<object?> command, object? parameter, string text, BelbenoGlyph glyph, bool isEnabled = true)
    {
        _contextMenuItems.Add(ContextMenuItem.Create(command, parameter, text, glyph, !isEnabled));
    }

    /// <summary>
    /// Same as the glyph overload but with an SVG icon, used for tag list and script entries.
    /// </summary>
    private void AddContextMenuItem(Action<object?> command, object? parameter, string text, ISvgIcon icon, bool isEnabled = true)
    {
        _contextMenuItems.Add(ContextMenuItem.Create(command, parameter, text, icon, !isEnabled));
    }

    private void AddContextMenuSeparator()
    {
        _contextMenuItems.Add(ContextMenuItem.CreateSeparator());
    }

    #endregion

    #region Dialogs

    /// <summary>
    /// Each dialog below has data fields and a visibility flag. RenderDialogs reads both, and the
    /// dialog writes the flag back through VisibleChanged when it closes itself.
    /// </summary>
    private TmStatus? _dialogTmStatus;
    /// <summary>
    /// Holds the same list instance as the element's Bindings, together with its tob, for the
    /// status dialog.
    /// </summary>
    private List<TobBinding>? _dialogTmStatusBindings;
    private Tob? _dialogTob;
    private bool _isDialogTmStatusVisible;

    private TmAnalog? _dialogTmAnalog;
    private bool _isDialogTmAnalogVisible;

    private TmAccum? _dialogTmAccum;
    private bool _isDialogTmAccumVisible;

    private TmAnalog? _dialogTmAlarmsAnalog;
    private bool _isDialogTmAlarmsVisible;

    private List<TobBinding>? _dialogBindings;
    private bool _isDialogBindingsVisible;

    /// <summary>
    /// Shared by the placards list, add, add-specific and edit dialogs, so moving from the list to
    /// add or edit keeps working on the same element.
    /// </summary>
    private Element? _dialogElement;
    private TmPlacard? _dialogPlacard;
    private TmPlacardAction _dialogAction;
    private bool _isDialogPlacardsVisible;
    private bool _isDialogPlacardsAddVisible;
    private bool _isDialogPlacardsEditVisible;
    private bool _isDialogPlacardsAddSpecificVisible;

    /// <summary>
    /// These lists are reused. Each open clears and refills them from the scene's indexed tags, so
    /// the dialog sees a snapshot taken when it opened.
    /// </summary>
    private readonly List<TmStatus> _dialogTmStatuses = new();
    private bool _isDialogTmStatusesVisible;

    private readonly List<TmAnalog> _dialogTmAnalogs = new();
    private bool _isDialogTmAnalogsVisible;

    private readonly List<TmAccum> _dialogTmAccums = new();
    private bool _isDialogTmAccumsVisible;

    private bool _isDialogTmTagListVisible;
    private SchemeTmTagList? _dialogTmTagList;

    /// <summary>
    /// Only visibility flags are reset. The data fields keep their values until the next open
    /// overwrites them.
    /// </summary>
    private void CloseDialogs()
    {
        _isDialogTmStatusVisible = false;
        _isDialogTmAnalogVisible = false;
        _isDialogTmAccumVisible = false;
        _isDialogBindingsVisible = false;
        _isDialogPlacardsVisible = false;
        _isDialogPlacardsAddVisible = false;
        _isDialogPlacardsAddSpecificVisible = false;
        _isDialogPlacardsEditVisible = false;
        _isDialogTmStatusesVisible = false;
        _isDialogTmAnalogsVisible = false;
        _isDialogTmAccumsVisible = false;
        _isDialogTmTagListVisible = false;
        _isDialogTmAlarmsVisible = false;
    }

    /// <summary>
    /// Reads LastSelectedElement instead of taking a parameter, so callers must select the element
    /// first, as HandlePointerUp and the context menu do.
    /// </summary>
    private void OpenTmStatus()
    {
        if (LastSelectedElement?.MainTmStatus == null) return;

        _dialogTmStatus = LastSelectedElement.MainTmStatus;
        _dialogTmStatusBindings = LastSelectedElement.Bindings;
        _dialogTob = LastSelectedElement.Tob;
        _isDialogTmStatusVisible = true;
    }

    /// <summary>
    /// Same pattern as OpenTmStatus for the selected element's analog, without bindings or tob.
    /// </summary>
    private void OpenTmAnalog()
    {
        if (LastSelectedElement?.MainTmAnalog == null) return;

        _dialogTmAnalog = LastSelectedElement.MainTmAnalog;
        _isDialogTmAnalogVisible = true;
    }

    /// <summary>
    /// Same pattern for the selected element's accumulator.
    /// </summary>
    private void OpenTmAccum()
    {
        if (LastSelectedElement?.MainTmAccum == null) return;

        _dialogTmAccum = LastSelectedElement.MainTmAccum;
        _isDialogTmAccumVisible = true;
    }

    /// <summary>
    /// An empty bindings list gives a toast instead of an empty dialog.
    /// </summary>
    private void OpenBindings(Element element)
    {
        if (element.Bindings.Count == 0)
        {
            ShowToast(L.Scheme_NoBindings);
            return;
        }

        _dialogBindings = element.Bindings;
        _isDialogBindingsVisible = true;
    }

    /// <summary>
    /// Shows the placards list for any element, including one without placards, where the list
    /// dialog offers adding.
    /// </summary>
    private void OpenPlacards(Element element)
    {
        _dialogElement = element;
        _isDialogPlacardsVisible = true;
    }

    /// <summary>
    /// The action tells SchemePlacardsAddSpecificDialog whether it is adding a ground or a gap
    /// placard.
    /// </summary>
    private void OpenSpecificAddPlacard(Element element, TmPlacardAction action)
    {
        _dialogElement = element;
        _dialogAction = action;
        _isDialogPlacardsAddSpecificVisible = true;
    }

    /// <summary>
    /// Switches from the list dialog to the add dialog, reusing _dialogElement from OpenPlacards.
    /// </summary>
    private void OpenPlacardsAdd()
    {
        _isDialogPlacardsVisible = false;
        _isDialogPlacardsAddVisible = true;
    }

    /// <summary>
    /// Hides the list and opens the editor for the chosen placard. The element comes from
    /// _dialogElement, which the list dialog used.
    /// </summary>
    private void OpenPlacardsEdit(ElementPlacard placard)
    {
        _isDialogPlacardsVisible = false;
        _dialogPlacard = placard.Placard;
        _isDialogPlacardsEditVisible = true;
    }

    /// <summary>
    /// The dialog lists every status indexed in the scene, in the dictionary's value order.
    /// </summary>
    private void OpenTmStatuses()
    {
        if (_scene == null) return;
        _dialogTmStatuses.Clear();
        _dialogTmStatuses.AddRange(_scene.IndexedTmStatuses.Values);
        _isDialogTmStatusesVisible = true;
    }

    private void OpenTmAnalogs()
    {
        if (_scene == null) return;
        _dialogTmAnalogs.Clear();
        _dialogTmAnalogs.AddRange(_scene.IndexedTmAnalogs.Values);
        _isDialogTmAnalogsVisible = true;
    }

    private void OpenTmAccums()
    {
        if (_scene == null) return;
        _dialogTmAccums.Clear();
        _dialogTmAccums.AddRange(_scene.IndexedTmAccums.Values);
        _isDialogTmAccumsVisible = true;
    }

    /// <summary>
    /// async void because it is called from a parameterless menu action. The names are listed in
    /// the scene's order, so the returned index maps back into the same list.
    /// </summary>
    private async void OpenTmTagLists()
    {
        if (_scene == null) return;

        var (isConfirmed, index) = await Infrastructure.SelectAsync(new SelectDialogModel(
            L.Scheme_SelectTmTagList, L.Scheme_OpenTmTagList,
            _scene.TmTagLists.Select(s => s.Name)));

        if (!isConfirmed) return;

        // ElementAtOrDefault returns null for an index outside the list, which ends the call
        // quietly.
        var tagList = _scene.TmTagLists.ElementAtOrDefault(index);
        if (tagList == null) return;

        OpenTmTagList(tagList.Id);
    }

    /// <summary>
    /// Looks up the list by id among the scene's lists. A miss shows an error and leaves the dialog
    /// closed.
    /// </summary>
    private void OpenTmTagList(Guid id)
    {
        if (_scene == null) return;

        _dialogTmTagList = _scene.TmTagLists.FirstOrDefault(list => list.Id == id);
        if (_dialogTmTagList == null)
        {
            ShowToastError(L.Scheme_Error_TmTagListNotFound);
            return;
        }
        _isDialogTmTagListVisible = true;
    }
    
    /// <summary>
    /// Used by the analog context menu. The analog comes from the item parameter, not from the
    /// selection.
    /// </summary>
    private void OpenTmAnalogAlarms(TmAnalog tmAnalog)
    {
        _dialogTmAlarmsAnalog = tmAnalog;
        _isDialogTmAlarmsVisible = true;
    }

    #endregion

    #region Extra Context Menu

    /// <summary>
    /// Toolbar menu with page-wide actions. It is built separately from the element menu and holds
    /// parameterless commands.
    /// </summary>
    private Telerik.Blazor.Components.TelerikContextMenu<ContextMenuItem>? _extraContextMenu;
    private readonly List<ContextMenuItem> _extraContextMenuItems = new();

    /// <summary>
    /// Not available on overview pages. It is positioned at client coordinates with no hit-testing,
    /// since it does not depend on an element.
    /// </summary>
    private void OpenExtraContextMenu(float menuX, float menuY)
    {
        _extraContextMenuItems.Clear();
        if (IsOverview) return;

        BuildExtraContextMenu();
        if (_extraContextMenuItems.Count == 0) return;

        _extraContextMenu?.ShowAsync(menuX + 5, menuY + 5); // Padding for positioning the drop downs
    }

    /// <summary>
    /// The enable flags come from the scene's tag counts. With no scene, a comparison such as null
    /// &gt; 0 is false, so every data item is disabled.
    /// </summary>
    private void BuildExtraContextMenu()
    {
        _extraContextMenuItems.Clear();

        var hasTmStatuses = _scene?.IndexedTmStatuses.Count > 0;
        var hasTmAnalogs = _scene?.IndexedTmAnalogs.Count > 0;
        var hasTmAccums = _scene?.IndexedTmAccums.Count > 0;
        var hasTmTagLists = _scene?.TmTagLists.Count > 0;

        // Refreshing tag info is enabled when any of the three tag types is present.
        AddExtraContextMenuItem(UpdateTelemetryInfoCommand, L.SchemeSvg__ExtraMenu_UpdateTelemetryInfo, BelbenoGlyph.Refresh,
            hasTmStatuses || hasTmAnalogs || hasTmAccums);

        AddExtraContextMenuItem(ToggleHighlightAbnormalStatusesCommand, L.Scheme__ExtraMenu_HighlightAbnormalStatuses, BelbenoGlyph.Highlight,
            hasTmStatuses);

        AddExtraContextMenuItem(ToggleHighlightNormalOffForNonGroundingStatusesCommand, L.Scheme__ExtraMenu_HighlightNormalOffForNonGroundingStatuses, BelbenoGlyph.Highlight,
            hasTmStatuses);

        // Debug output and both saving items are always enabled, even without telemetry.
        AddExtraContextMenuItem(ToggleOutputDebugInformationCommand, L.SchemeSvg__ExtraMenu_OutputDebugInformation, BelbenoGlyph.OpenSettings,
            true);

        AddExtraContextMenuSeparator();

        AddExtraContextMenuItem(SaveSceneToFileCommand, L.Scheme__ExtraMenu_SaveSceneToFile, BelbenoGlyph.Save,
            true);

        AddExtraContextMenuItem(SaveSceneVisibleFragmentToFileCommand, L.Scheme__ExtraMenu_SaveSceneVisibleFragmentToFile, BelbenoGlyph.Save,
            true);

        AddExtraContextMenuSeparator();

        AddExtraContextMenuItem(OpenTmStatusesCommand, L.Scheme__ExtraMenu_OpenTmStatuses, BelbenoGlyph.OpenTable,
            hasTmStatuses);

        AddExtraContextMenuItem(OpenTmAnalogsCommand, L.Scheme__ExtraMenu_OpenTmAnalogs, BelbenoGlyph.OpenTable,
            hasTmAnalogs);

        AddExtraContextMenuItem(OpenTmAccumsCommand, L.Scheme__ExtraMenu_OpenTmAccums, BelbenoGlyph.OpenTable,
            hasTmAccums);

        AddExtraContextMenuItem(OpenTmTagListsCommand, L.SchemeSvg__ExtraMenu_OpenTmTagLists, SvgIcon.StarOutline,
            hasTmTagLists);
    }

    /// <summary>
    /// These wrappers adapt the page methods to the parameterless Action that extra menu items
    /// carry.
    /// </summary>
    private async void UpdateTelemetryInfoCommand()
    {
        await UpdateTelemetryInfo();
    }

    private void SaveSceneToFileCommand()
    {
        SaveSceneToFile();
    }

    private void SaveSceneVisibleFragmentToFileCommand()
    {
        SaveSceneVisibleFragmentToFile();
    }

    private void ToggleHighlightAbnormalStatusesCommand()
    {
        ToggleHighlightAbnormalStatuses();
    }

    private void ToggleHighlightNormalOffForNonGroundingStatusesCommand()
    {
        ToggleHighlightNormalOffForNonGroundingStatuses();
    }

    private void ToggleOutputDebugInformationCommand()
    {
        ToggleOutputDebugInformation();
    }

    private void OpenTmStatusesCommand()
    {
        OpenTmStatuses();
    }

    private void OpenTmAnalogsCommand()
    {
        OpenTmAnalogs();
    }

    private void OpenTmAccumsCommand()
    {
        OpenTmAccums();
    }

    private void OpenTmTagListsCommand()
    {
        OpenTmTagLists();
    }

    private void OpenEventsArchiveCommand()
    {
        OpenEventsArchive();
    }

    private async void AckAllCommand()
    {
        await AckAll();
    }

    /// <summary>
    /// Items without a command do nothing when clicked.
    /// </summary>
    private static void HandleExtraContextMenuCommand(ContextMenuItem item)
    {
        item.Command?.Invoke();
    }

    /// <summary>
    /// As with element items, isEnabled is negated because the item stores a disabled flag.
    /// </summary>
    private void AddExtraContextMenuItem(Action command, string text, BelbenoGlyph glyph, bool isEnabled = true)
    {
        _extraContextMenuItems.Add(ContextMenuItem.Create(command, text, glyph, !isEnabled));
    }

    private void AddExtraContextMenuItem(Action command, string text, ISvgIcon icon, bool isEnabled = true)
    {
        _extraContextMenuItems.Add(ContextMenuItem.Create(command, text, icon, !isEnabled));
    }

    private void AddExtraContextMenuSeparator()
    {
        _extraContextMenuItems.Add(ContextMenuItem.CreateSeparator());
    }

    #endregion

    #region Navigator

    /// <summary>
    /// Tailwind position classes for the navigator's corner, set once from user settings.
    /// </summary>
    private string NavigatorLocationClass { get; set; } = string.Empty;
    private bool IsNavigatorVisible { get; set; }
    private float NavigatorWidth { get; set; }
    private float NavigatorHeight { get; set; }
    /// <summary>
    /// Ratio from scene units to navigator pixels, used both to size the navigator and to convert
    /// navigator drags into scene offsets.
    /// </summary>
    private float NavigatorScale { get; set; }

    /// <summary>
    /// Upper bounds for the navigator size, taken from user settings.
    /// </summary>
    private int _navigatorMaxWidth;
    private int _navigatorMaxHeight;
    /// <summary>
    /// Position of the left press on the navigator, with -1 meaning no press.
    /// _isNavigatorViewDragged tells a drag apart from a click on release.
    /// </summary>
    private float _navigatorViewDragX = -1f;
    private float _navigatorViewDragY = -1f;
    private bool _isNavigatorViewDragged;

    /// <summary>
    /// Called once in OnInitialized, so settings changed later apply only to a new page instance.
    /// Any location other than the three named corners falls to bottom-right.
    /// </summary>
    private void UpdateNavigatorSettings(UserSettingsDto userSettings)
    {
        _navigatorMaxWidth = userSettings.SchemeNavigatorMaxWidth;
        _navigatorMaxHeight = userSettings.SchemeNavigatorMaxHeight;
        IsNavigatorVisible = userSettings.IsSchemeNavigatorVisibleByDefault;
        NavigatorLocationClass = userSettings.SchemeNavigatorLocation switch
        {
            SettingsCornerLocation.TopLeft => "top-[8px] left-[8px]",
            SettingsCornerLocation.TopRight => "top-[8px] right-[8px]",
            SettingsCornerLocation.BottomLeft => "bottom-[8px] left-[8px]",
            _ => "bottom-[8px] right-[8px]",
        };
    }

    /// <summary>
    /// Overview pages never show the navigator. Otherwise the scaled size follows the scene's
    /// proportions, so a 2000 by 1000 scene at a navigator scale of 0.1 gives a 200 by 100 canvas.
    /// </summary>
    private void UpdateNavigatorSizeBasedOnScene(Scene scene)
    {
        if (IsOverview)
        {
            IsNavigatorVisible = false;
            return;
        }

        NavigatorScale = SchemeViewport.GetNavigatorScale(_navigatorMaxWidth, _navigatorMaxHeight, scene.SizeX, scene.SizeY);
        NavigatorWidth = scene.SizeX * NavigatorScale;
        NavigatorHeight = scene.SizeY * NavigatorScale;
    }

    private void ToggleNavigator()
    {
        IsNavigatorVisible = !IsNavigatorVisible;
    }

    /// <summary>
    /// The scene receives the main view's offsets, scale and canvas size as well as the navigator
    /// scale, so the navigator can relate the main view to the whole scene.
    /// </summary>
    private void OnPaintNavigatorSurface(SKPaintSurfaceEventArgs e)
    {
        if (IsOverview || !IsNavigatorVisible) return;

        _scene?.PaintNavigator(e.Surface.Canvas, NavigatorScale,
            X, Y, Scale, _canvasWidth, _canvasHeight);
    }

    /// <summary>
    /// Offsets here are relative to the navigator canvas, not to the main canvas.
    /// </summary>
    private void OnNavigatorPointerDown(PointerEventArgs e)
    {
        HandleNavigatorPointerDown((float)e.OffsetX, (float)e.OffsetY, (MouseButtonType)e.Button);
    }

    private void OnNavigatorPointerUp(PointerEventArgs e)
    {
        HandleNavigatorPointerUp((float)e.OffsetX, (float)e.OffsetY, (MouseButtonType)e.Button);
    }

    private void OnNavigatorPointerMove(PointerEventArgs e)
    {
        HandleNavigatorPointerMoved((float)e.ClientX, (float)e.ClientY, (float)e.OffsetX, (float)e.OffsetY, (MouseButtonType)e.Button);
    }

    private void OnNavigatorWheel(WheelEventArgs e)
    {
        HandleNavigatorPointerWheelChanged((float)e.OffsetX, (float)e.OffsetY, (float)e.DeltaY);
    }

    /// <summary>
    /// Only the left button starts a navigator drag.
    /// </summary>
    private void HandleNavigatorPointerDown(float x, float y, MouseButtonType mouseButtonType)
    {
        if (mouseButtonType == MouseButtonType.Left)
        {
            _navigatorViewDragX = x;
            _navigatorViewDragY = y;
        }
    }

    private void HandleNavigatorPointerUp(float x, float y, MouseButtonType mouseButtonType)
    {
        // The right button is ignored. A release that ends a drag does not also count as a click
        // that recenters the view.
        if (mouseButtonType == MouseButtonType.Right) return;

        if (TryStopNavigatorDragging()) return;
        if (IsOverview || !IsNavigatorVisible) return;

        // A click on the navigator centers the main view on the clicked point, converted from
        // navigator to scene coordinates at the current Scale.
        X = -CorrectedNavigatorCoord(x) + _canvasWidth / 2f;
        Y = -CorrectedNavigatorCoord(y) + _canvasHeight / 2f;
    }

    private void HandleNavigatorPointerMoved(float clientX, float clientY, float x, float y, MouseButtonType mouseButtonType)
    {
        // Panning needs an active press and an actual change of position, so a press without
        // movement stays a click.
        if (_navigatorViewDragX >= 0f && (!_navigatorViewDragX.Equals(x) || !_navigatorViewDragY.Equals(y)))
        {
            // Navigator movement is converted to scene offsets and negated, because dragging the
            // viewport frame moves the scene the other way.
            Move(-CorrectedNavigatorCoord(x - _navigatorViewDragX), -CorrectedNavigatorCoord(y - _navigatorViewDragY));
            _navigatorViewDragX = x;
            _navigatorViewDragY = y;
            _isNavigatorViewDragged = true;
        }
    }

    /// <summary>
    /// Always resets the drag state and reports whether a drag took place, which
    /// HandleNavigatorPointerUp uses to skip the click action.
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
        _navigatorViewDragX = -1f;
        _navigatorViewDragY = -1f;
        _isNavigatorViewDragged = false;
    }

    /// <summary>
    /// The pointer position is ignored here, so wheel zoom over the navigator zooms around the main
    /// canvas center.
    /// </summary>
    private void HandleNavigatorPointerWheelChanged(float x, float y, float deltaY)
    {
        if (deltaY < 0) ZoomUpView();
        else ZoomDownView();
    }

    /// <summary>
    /// Converts a navigator distance into the main view's coordinates, using both the navigator
    /// scale and the current Scale.
    /// </summary>
    private float CorrectedNavigatorCoord(float coord)
    {
        return SchemeViewport.GetCorrectedNavigatorCoord(coord, NavigatorScale, Scale);
    }

    #endregion

    #region Placard Pan

    private bool _isPlacardPanMode;
    /// <summary>
    /// Each arrow press moves the placard by this many units. For example, three left presses from
    /// OffsetX 10 give -14.
    /// </summary>
    private const int PanOffsetStep = 8;
    /// <summary>
    /// The placard being moved, or null outside pan mode. Every move method checks it, so buttons
    /// pressed outside pan mode do nothing.
    /// </summary>
    private ElementPlacard? _pannedPlacard;
    /// <summary>
    /// Offsets captured when moving starts, which ResetMovedPlacard restores.
    /// </summary>
    private int _previousOffsetX;
    private int _previousOffsetY;

    /// <summary>
    /// Live updates stop while a placard is moved, so incoming placard refreshes cannot overwrite
    /// the unsaved offset.
    /// </summary>
    private void StartMovingPlacard(ElementPlacard placard)
    {
        _isDialogPlacardsVisible = false;
        _pannedPlacard = placard;
        _previousOffsetX = _pannedPlacard.Placard.OffsetX;
        _previousOffsetY = _pannedPlacard.Placard.OffsetY;

        // The placards dialog that calls this can only exist with a loaded scene, which the
        // null-forgiving operator relies on.
        _scene!.SetElementWithPlacardToHighlight(_pannedPlacard.Element);
        _isPlacardPanMode = true;
        StopUpdateServices();
        RefreshPannedPlacard();
    }

    private async Task SaveMovedPlacard()
    {
        if (_pannedPlacard == null) return;

        // The offset is stored through the service before pan mode ends and updates resume.
        await PlacardsService.UpdatePlacardOffset(_pannedPlacard.Element, _pannedPlacard.Placard,
            offsetX: _pannedPlacard.Placard.OffsetX, offsetY: _pannedPlacard.Placard.OffsetY);
        await StopMovingPlacard();
    }

    private async Task ResetMovedPlacard()
    {
        if (_pannedPlacard == null) return;

        // Discarding restores the offsets captured when moving started.
        _pannedPlacard.Placard.OffsetX = _previousOffsetX;
        _pannedPlacard.Placard.OffsetY = _previousOffsetY;
        RefreshPannedPlacard();
        await StopMovingPlacard();
    }

    /// <summary>
    /// Telemetry is fully reread because changes were missed while updates were stopped.
    /// </summary>
    private async Task StopMovingPlacard()
    {
        // _pannedPlacard is cleared before the await, so move buttons pressed while telemetry
        // reloads change nothing.
        _pannedPlacard = null;
        _scene!.ClearElementWithPlacardToHighlight();
        _isPlacardPanMode = false;
        await ForceUpdateTelemetry();
        StartUpdateServices();
        InvalidateCanvas();
    }

    private void MovePlacardLeft()
    {
        if (_pannedPlacard == null) return;
        // Left and right change OffsetX, up and down change OffsetY, and each change is redrawn at
        // once.
        _pannedPlacard.Placard.OffsetX -= PanOffsetStep;
        RefreshPannedPlacard();
    }

    private void MovePlacardRight()
    {
        if (_pannedPlacard == null) return;
        _pannedPlacard.Placard.OffsetX += PanOffsetStep;
        RefreshPannedPlacard();
    }

    private void MovePlacardUp()
    {
        if (_pannedPlacard == null) return;
        _pannedPlacard.Placard.OffsetY -= PanOffsetStep; // JS coordinates are top-down
        RefreshPannedPlacard();
    }

    private void MovePlacardDown()
    {
        if (_pannedPlacard == null) return;
        _pannedPlacard.Placard.OffsetY += PanOffsetStep; // JS coordinates are top-down
        RefreshPannedPlacard();
    }

    private void RefreshPannedPlacard()
    {
        if (_pannedPlacard == null) return;

        // The placard bound is recomputed after each offset change so it is drawn and hit-tested
        // in its new place.
        _pannedPlacard.PrepareBound();
        InvalidateCanvas();
    }

    #endregion

    /// <summary>
    /// Runs once per component before the first parameters arrive. Navigator settings are therefore
    /// read once, not for each document shown later.
    /// </summary>
    protected override void OnInitialized()
    {
        SetTitleAndIcon(L.DocType_Scheme, PageIcon.Scheme);
        UpdateNavigatorSettings(Infrastructure.UserSettings);
    }

    /// <summary>
    /// Runs only when DocId or PageId actually changed; re-setting the same parameters keeps the
    /// loaded scene, timers and named sets untouched.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // PageId is nullable, so a change between null and 0 also counts as a change; the scene
        // itself treats null as page 0.
        if (DocId == _previousDocId && PageId == _previousPageId) return;
        _previousDocId = DocId;
        _previousPageId = PageId;

        // The busy state and a first message are set and rendered before any await, so the
        // indicator shows while the document downloads.
        _isBusy = true;
        _busyContent = L.Scheme__Busy_SchemeLoading;
        StateHasChanged();

        // Old timers, subscriptions, named sets and scene are torn down before the new document is
        // fetched, so no tick of the previous scene can touch the new one.
        CleanupCurrentState();

        // The group id is stored along with the name and the page title is set before the content
        // is fetched, so the title shows during loading.
        var (docName, schemeId, groupId, isInModel, extraInfo) = await Api.GetSchemeInfo(DocId);
        _docName = docName;
        _groupId = groupId;
        SetTitle(docName);

        // The scheme content arrives as bytes and is decoded as UTF-8 before the Scene parses it.
        var content = Encoding.UTF8.GetString(await Api.GetSchemeContent(DocId));
        // The scene is built and filled in a local variable and assigned to _scene only near the
        // end, so timers, paint and input handlers never see a half-loaded scene.
        Scene tempScene;
        try
        {
            tempScene = new Scene(schemeId, content, PageId.GetValueOrDefault(), Infrastructure.SchemeSettings);
        }
        catch (SchemeParserException ex)
        {
            ShowToastError(ex.Message);
            // Parser errors are shown as a toast and then rethrown, so loading stops here and
            // _isBusy stays true.
            throw new Exception(string.Format(L.Scheme_LoadErrorWithMessage, ex.Message));
        }

        // The script is initialized before tags and bindings are filled, so its event handlers are
        // attached before the first InvokeScriptUpdate below.
        await InitializeScript(tempScene);

        _schemeExtraInfo = extraInfo;
        tempScene.IsInModel = isInModel;
        // Tobs are initialized before bindings and model info are attached to them.
        tempScene.InitTobs();

        // Read before UpdateBindingsAndTelemetryInfo, which checks this flag to decide whether to
        // load telemetry info now or later.
        _deferTelemetryInfoUpdate = Infrastructure.UserSettings.IsSchemeDeferredTelemetryInfoUpdate;
        _busyContent = L.Scheme__Busy_InfoLoading;
        StateHasChanged();
        // Bindings come first because UpdateModelInfo and the customizations that follow work on
        // what the bindings attached to the scene.
        await UpdateBindingsAndTelemetryInfo(tempScene);
        await UpdateModelInfo(tempScene);
        tempScene.UpdateElementsWithCustomizations();

        _busyContent = L.Scheme__Busy_ValuesLoading;
        StateHasChanged();
        // Named sets have to exist before UpdateTelemetry, which reads values through their names.
        await CreateTelemetrySets(tempScene);
        await UpdateTelemetry(tempScene);
        // Topology and placards load after the first values. The three Update... calls then push
        // tob, analog and accumulator data into the elements before the script's first update.
        await UpdateModelTopology(tempScene);
        await UpdatePlacardsAndPermittedGrounds(tempScene);
        tempScene.UpdateElementsWithTobs();
        tempScene.UpdateElementsWithTmAnalogsAndAccums();
        tempScene.InvokeScriptUpdate();
        UpdateNavigatorSizeBasedOnScene(tempScene);

        // A positive scene override in milliseconds replaces the user's update frequency; zero or
        // less keeps the setting. For example, 500 gives a 0.5 s main timer.
        _mainUpdateInterval = Infrastructure.UserSettings.SchemeTelemetryUpdateFrequency.GetTimeSpan();
        if (tempScene.OverridenUpdateInterval > 0)
            _mainUpdateInterval = TimeSpan.FromMilliseconds(tempScene.OverridenUpdateInterval);

        // Without a positive override the tick interval keeps its current value.
        if (tempScene.OverridenTickInterval > 0)
            _scriptTickInterval = TimeSpan.FromMilliseconds(tempScene.OverridenTickInterval);

        // Counted in ticks of the extra timer, which fires once a minute; zero turns off periodic
        // telemetry info refresh.
        _extraUpdateTelemetryInfoTicksRequired = Infrastructure.UserSettings.SchemeTelemetryInfoUpdateFrequency.GetIntervalInMinutes();

        // Random suffix for the DOM ids that JS interop uses to find this page's canvas and
        // tooltip, so several scheme pages do not collide.
        _randomIdForJsInterop = StringUtil.GenerateRandomString(8);

        _scene = tempScene;
        // Handlers are attached only after loading, so the value updates made during loading raise
        // no flags. The first paint draws the loaded values anyway.
        _scene.TmStatusChanged += OnSceneTmStatusChanged;
        _scene.TmAnalogChanged += OnSceneTmAnalogChanged;
        _scene.TmAccumChanged += OnSceneTmAccumChanged;
        _scene.TobChanged += OnSceneTobChanged;

        // Fitting and positioning wait for the first paint, because canvas size is only known
        // inside OnPaintMainSurface.
        _isFirstRender = true;
        InvalidateCanvas();

        _isBusy = false;
        _busyContent = string.Empty;

        // Runs after _isBusy is cleared, so the page is usable while tag info loads. The call is
        // async void and is not awaited.
        if (_deferTelemetryInfoUpdate) StartDeferredTelemetryInfoUpdate(tempScene);

        _pagesNames.Clear();
        _pagesNames.AddRange(_scene.PagesNames);
        // Needs _scene already assigned, because it reads the scene's level.
        PrepareBindingsModesButtons();

        // Blink events are subscribed only when the unacked style blinks; CleanupCurrentState
        // checks the same setting to unsubscribe.
        if (Infrastructure.SchemeSettings.SchemeUnackedStyle.IsBlinking())
            EventBus.Subscribe<BlinkEvent>(UpdateBlinkPhase);
        // Held for the whole life of this scene. It is removed in CleanupCurrentState, not in
        // StopUpdateServices.
        EventBus.Subscribe<ServerReconnectEvent>(CreateTelemetrySetsOnServerReconnect);
        // Starts both timer loops, the script tick loop when the script wants ticks, and the
        // topology and placard subscriptions.
        StartUpdateServices();

        // The tooltip timer is created without a due time; HandlePointerMovedToolTip arms it.
        _elementToolTipTimer = new System.Threading.Timer(ElementToolTipTick);
    }

    private void PrepareBindingsModesButtons()
    {
        _bindingsModes.Clear();
        // Reset to None first, so a scene without a level leaves no mode from the previous scene.
        SelectedBindingsMode = SchemeBindingsMode.None;

        if (IsOverview) return;

        if (_scene == null || _scene.Level == SchemeLevel.None) return;

        // Three modes apply at every level and PowerGrid adds two more before PortableGround, so a
        // PowerGrid scene gets six buttons and other levels four.
        _bindingsModes.Add(SchemeBindingsMode.Measurement);
        _bindingsModes.Add(SchemeBindingsMode.DamageLocation);
        _bindingsModes.Add(SchemeBindingsMode.TechParam);

        if (_scene.Level == SchemeLevel.PowerGrid)
        {
            _bindingsModes.Add(SchemeBindingsMode.RelayProtection);
            _bindingsModes.Add(SchemeBindingsMode.Regime);
        }

        _bindingsModes.Add(SchemeBindingsMode.PortableGround);

        // The first mode, Measurement, is selected by default whenever any modes are offered.
        SelectedBindingsMode = _bindingsModes.First();
    }

    /// <summary>
    /// TmTagList bindings are resolved into tag lists through extra requests; a failed list is
    /// logged and skipped so the rest of the bindings still load.
    /// </summary>
    private async Task UpdateBindingsAndTelemetryInfo(Scene scene)
    {
        // All bindings of the document are fetched in one request and then sorted by type.
        var allBindings = await Api.GetSchemeBindings(DocId);

        foreach (var binding in allBindings)
        {
            if (binding.BindingType == TobBindingType.TmTagList)
            {
                // A tag list binding whose value is not a Guid is skipped entirely and is not
                // added as a plain binding.
                if (Guid.TryParse(binding.Value, out var tmTagListId))
                {
                    try
                    {
                        // One request per tag list, made one after another. Only the tag
                        // collections are used from each result.
                        var (_, tmStatuses, tmAnalogs, tmAccums) = await Api.GetTmTagList(tmTagListId);
                        scene.AddTmTagListBinding(binding, tmTagListId, binding.Name, tmStatuses, tmAnalogs, tmAccums);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(L.Query_Error);
                    }
                }
            }
            else
            {
                // Every other binding type goes to the scene unchanged.
                scene.AddBinding(binding);
            }
        }

        // With deferred loading, telemetry info is fetched after the page is shown, by
        // StartDeferredTelemetryInfoUpdate.
        if (_deferTelemetryInfoUpdate) return;

        await UpdateTelemetryInfo(scene);
    }

    /// <summary>
    /// Does nothing for scenes without telemetry. It sends every indexed tag, and a failure is only
    /// logged, not shown to the user.
    /// </summary>
    private async Task UpdateTelemetryInfo(Scene scene)
    {
        if (!scene.HasTelemetry) return;

        try
        {
            await Api.UpdateTelemetryInfo(scene.IndexedTmStatuses.Values.ToList(),
                scene.IndexedTmAnalogs.Values.ToList(), scene.IndexedTmAccums.Values.ToList());
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(L.Query_Error);
        }
    }

    /// <summary>
    /// Parameterless form for the extra menu and the extra timer, which act on whatever scene is
    /// current.
    /// </summary>
    private async Task UpdateTelemetryInfo()
    {
        if (_scene == null) return;
        await UpdateTelemetryInfo(_scene);
    }

    /// <summary>
    /// async void is fire-and-forget; _isTelemetryInfoLoading guards against a second concurrent
    /// run and drives the loading warning.
    /// </summary>
    private async void StartDeferredTelemetryInfoUpdate(Scene scene)
    {
        if (_isTelemetryInfoLoading || !scene.HasTelemetry) return;

        _isTelemetryInfoLoading = true;
        StateHasChanged();

        try
        {
            // UpdateTelemetryInfo catches its own errors, and finally still clears the flag and
            // redraws the warning and canvas in every case.
            await UpdateTelemetryInfo(scene);
        }
        finally
        {
            _isTelemetryInfoLoading = false;
            StateHasChanged();
            InvalidateCanvas();
        }
    }

    /// <summary>
    /// Set names combine the user id with a random suffix plus a type suffix (_s, _a, _c), so every
    /// page instance gets its own server-side sets.
    /// </summary>
    private async Task CreateTelemetrySets(Scene scene)
    {
        if (!scene.HasTelemetry) return;

        // Shared prefix of the three set names, made of the user id and an 8-character random
        // string. The type suffix is added below.
        var name = $"{Infrastructure.User.Id}{StringUtil.GenerateRandomString(8)}";

        // A set is created only for a tag type the scene has; the matching name field stays empty
        // otherwise and DeleteTelemetrySets skips it.
        if (scene.IndexedTmStatuses.Count > 0)
        {
            _tmStatusesNamedSet = name + "_s";
            // The set is registered with all indexed statuses, so later value requests only need
            // its name.
            await Api.CreateTmTagNamedSet(_tmStatusesNamedSet, TmType.Status, scene.IndexedTmStatuses.Values);
        }

        if (scene.IndexedTmAnalogs.Count > 0)
        {
            _tmAnalogsNamedSet = name + "_a";
            await Api.CreateTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog, scene.IndexedTmAnalogs.Values);

        }

        if (scene.IndexedTmAccums.Count > 0)
        {
            _tmAccumsNamedSet = name + "_c";
            await Api.CreateTmTagNamedSet(_tmAccumsNamedSet, TmType.Accum, scene.IndexedTmAccums.Values);
        }
    }

    /// <summary>
    /// Each name is cleared after deletion, so a second cleanup call does not delete the same set
    /// twice.
    /// </summary>
    private async Task DeleteTelemetrySets()
    {
        // Each set is deleted only when its name is non-empty, that is, only when
        // CreateTelemetrySets made it.
        if (!string.IsNullOrEmpty(_tmStatusesNamedSet))
        {
            await Api.DeleteTmTagNamedSet(_tmStatusesNamedSet, TmType.Status);
            _tmStatusesNamedSet = string.Empty;
        }

        if (!string.IsNullOrEmpty(_tmAnalogsNamedSet))
        {
            await Api.DeleteTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog);
            _tmAnalogsNamedSet = string.Empty;
        }

        if (!string.IsNullOrEmpty(_tmAccumsNamedSet))
        {
            await Api.DeleteTmTagNamedSet(_tmAccumsNamedSet, TmType.Accum);
            _tmAccumsNamedSet = string.Empty;
        }
    }

    /// <summary>
    /// A failure shows an error toast with the exception message, and loading continues without
    /// model info.
    /// </summary>
    private async Task UpdateModelInfo(Scene scene)
    {
        try
        {
            await Api.UpdateModelInfo(scene.Tobs);
        }
        catch (Exception ex)
        {
            ShowToastError(string.Format(L.Scheme_TopologyError, ex.Message));
        }
    }

    /// <summary>
    /// Refreshes topology state for every tob. The TobChanged handler flags any change for the
    /// callers to redraw.
    /// </summary>
    private async Task UpdateModelTopology(Scene scene)
    {
        try
        {
            await Api.UpdateModelTopology(scene.Tobs);
        }
        catch (Exception ex)
        {
            // On failure every tob's topology status is reset to None, so stale topology colouring
            // is not shown as current.
            scene.Tobs.ForEach(tob => tob.UpdateTopologyStatus(CimTopologyStatus.None));
            ShowToastError(string.Format(L.Scheme_TopologyError, ex.Message));
        }
    }

    /// <summary>
    /// Adapter with the event's signature, so the event bus can call the parameterless update.
    /// </summary>
    private async Task UpdateModelTopology(TopologyChangedEvent e)
    {
        await UpdateModelTopology();
    }

    /// <summary>
    /// Works on whatever scene is current, for the extra timer, the event bus and ForceUpdateAll.
    /// </summary>
    private async Task UpdateModelTopology()
    {
        if (_scene == null) return;

        await UpdateModelTopology(_scene);

        // The redraw happens only if OnSceneTobChanged fired during the update.
        if (!_sceneTopologyChanged) return;

        _sceneTopologyChanged = false;
        InvalidateCanvas();
    }

    /// <summary>
    /// Reads all values of the named sets, unlike UpdateTelemetry, which only reads values changed
    /// since the last call.
    /// </summary>
    private async Task ForceUpdateTelemetry(Scene scene)
    {
        // Nothing to read for a scene without telemetry.
        if (!scene.HasTelemetry) return;

        try
        {
            // Names of missing tag types are passed as empty strings.
            var (tmStatuses, tmAnalogs, tmAccums) = await Api.GetTmTagsNamedSetsAllValues(_tmStatusesNamedSet, _tmAnalogsNamedSet, _tmAccumsNamedSet);

            // Only non-empty result lists are applied, so an empty list leaves that type's values
            // as they were.
            if (tmStatuses.Count > 0) scene.UpdateChangedTmStatuses(tmStatuses);
            if (tmAnalogs.Count > 0) scene.UpdateChangedTmAnalogs(tmAnalogs);
            if (tmAccums.Count > 0) scene.UpdateChangedTmAccums(tmAccums);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(L.Query_Error);
        }
    }

    private async Task ForceUpdateTelemetry()
    {
        if (_scene == null) return;
        await ForceUpdateTelemetry(_scene);
    }

    private async Task UpdateTelemetry(Scene scene)
    {
        if (!scene.HasTelemetry) return;

        try
        {
            // Returns only values changed since the previous request, so the first call after set
            // creation is what loads the initial values.
            var (tmStatuses, tmAnalogs, tmAccums) = await Api.GetTmTagsNamedSetsUpdatedValues(_tmStatusesNamedSet, _tmAnalogsNamedSet, _tmAccumsNamedSet);

            if (tmStatuses.Count > 0) scene.UpdateChangedTmStatuses(tmStatuses);
            if (tmAnalogs.Count > 0) scene.UpdateChangedTmAnalogs(tmAnalogs);
            if (tmAccums.Count > 0) scene.UpdateChangedTmAccums(tmAccums);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(L.Query_Error);
        }
    }

    /// <summary>
    /// Parameterless form for the main timer loop.
    /// </summary>
    private async Task UpdateTelemetry()
    {
        if (_scene == null) return;
        await UpdateTelemetry(_scene);
    }

    /// <summary>
    /// Runs after every timer tick; the canvas is redrawn only when a scene change event or a
    /// script property change set a flag.
    /// </summary>
    private void InvalidateCanvasAfterUpdateIfNeeded()
    {
        if (!_sceneTelemetryChanged && !_scriptPropertyChanged) return;

        if (_sceneTelemetryChanged)
        {
            _sceneTelemetryChanged = false;
            if (_elementToolTip != null)
            {
                // Extra update to ensure that the tooltip is colored tp match the element state
                StateHasChanged();
            }
        }
        if (_scriptPropertyChanged)
        {
            _scriptPropertyChanged = false;
        }

        // A script property change alone also leads here, so script-driven visuals are redrawn
        // without a telemetry change.
        InvalidateCanvas();
    }

    /// <summary>
    /// Adapter so the event bus can trigger the placard refresh.
    /// </summary>
    private async Task UpdatePlacardsAndPermittedGrounds(PlacardsChangedEvent e)
    {
        await UpdatePlacardsAndPermittedGrounds();
    }

    /// <summary>
    /// Always redraws after refreshing, unlike the topology update, which redraws only on a flagged
    /// change.
    /// </summary>
    private async Task UpdatePlacardsAndPermittedGrounds()
    {
        if (_scene == null) return;

        await UpdatePlacardsAndPermittedGrounds(_scene);

        InvalidateCanvas();
    }

    /// <summary>
    /// Placards are loaded first and permitted grounds second, one after the other.
    /// </summary>
    private async Task UpdatePlacardsAndPermittedGrounds(Scene scene)
    {
        await UpdatePlacards(scene);
        await UpdatePermittedGrounds(scene);
    }

    /// <summary>
    /// Each placard gets its Type from Infrastructure.PlacardTypes when its TypeId is known.
    /// Otherwise Type keeps whatever the API returned.
    /// </summary>
    private async Task UpdatePlacards(Scene scene)
    {
        try
        {
            var result = await Api.GetSchemePlacards(DocId, scene.UsesParentBindings);
            foreach (var x in result)
            {
                if (Infrastructure.PlacardTypes.TryGetValue(x.TypeId, out var type))
                {
                    x.Type = type;
                }
            }
            // The scene receives the complete list. A failed request is only logged and leaves the
            // scene's placards as they were.
            scene.SetPlacards(result);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(L.Query_Error);
        }
    }

    /// <summary>
    /// Same type lookup as UpdatePlacards, applied to the permitted grounds.
    /// </summary>
    private async Task UpdatePermittedGrounds(Scene scene)
    {
        try
        {
            var result = await Api.GetSchemePermittedGrounds(DocId, scene.UsesParentBindings);
            foreach (var x in result){
                if (Infrastructure.PlacardTypes.TryGetValue(x.TypeId, out var type)){
                    x.Type = type;
                }
            }
            scene.SetPermittedGrounds(result);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(L.Query_Error);
        }
    }

    /// <summary>
    /// Change handlers only set flags. The redraw waits for the next timer tick, so many changes
    /// within one tick cause one redraw.
    /// </summary>
    private void OnSceneTmStatusChanged()
    {
        _sceneTelemetryChanged = true;
    }

    private void OnSceneTmAnalogChanged()
    {
        _sceneTelemetryChanged = true;
    }

    private void OnSceneTmAccumChanged()
    {
        _sceneTelemetryChanged = true;
    }

    /// <summary>
    /// Topology changes use their own flag, which UpdateModelTopology consumes rather than the tick
    /// handler.
    /// </summary>
    private void OnSceneTobChanged()
    {
        _sceneTopologyChanged = true;
    }

    private void UpdateBlinkPhase(BlinkEvent e)
    {
        // Re-checked because the event can arrive after the setting changed.
        if (!Infrastructure.SchemeSettings.SchemeUnackedStyle.IsBlinking()) return;

        // Update is asynchronous, and it's possible have an outdated canvas at some point
        JsInterop.ToggleCanvasUnackedPhase(_randomIdForJsInterop, e.IsBlinkPhaseOn);
    }

    /// <summary>
    /// Named sets are server-side, so after a reconnect they are created again under fresh names.
    /// </summary>
    private async Task CreateTelemetrySetsOnServerReconnect(ServerReconnectEvent e)
    {
        // The old names are overwritten with the newly created ones.
        if (_scene != null) await CreateTelemetrySets(_scene);
    }

    #region Rendering and input

    /// <summary>
    /// Component references captured during rendering. They are null until the canvases first
    /// render, hence the null-conditional calls in InvalidateCanvas.
    /// </summary>
    private SKCanvasView? _mainCanvasView;
    private SKCanvasView? _controlCanvasView;
    private SKCanvasView? _navigatorCanvasView;
    private Scene? _scene;

    /// <summary>
    /// Group id of the loaded document, taken from the scheme info.
    /// </summary>
    private int? _groupId;
    /// <summary>
    /// Set at the end of loading and cleared by the first main paint, which then positions the view
    /// once.
    /// </summary>
    private bool _isFirstRender;

    /// <summary>
    /// User setting read at load. When true, tag info is fetched after the page appears instead of
    /// during loading.
    /// </summary>
    private bool _deferTelemetryInfoUpdate;
    /// <summary>
    /// True while a deferred tag info load runs. It guards against overlapping runs and shows the
    /// loading warning.
    /// </summary>
    private bool _isTelemetryInfoLoading;

    /// <summary>
    /// Canvas size is taken from the clip bounds on every paint; zoom, fit and centering use the
    /// last painted size.
    /// </summary>
    private void OnPaintMainSurface(SKPaintSurfaceEventArgs e)
    {
        // The size is truncated to whole pixels. Zoom centering, fitting and visibility checks all
        // use these last painted values.
        var skRect = e.Surface.Canvas.LocalClipBounds;
        _canvasWidth = (int)skRect.Width;
        _canvasHeight = (int)skRect.Height;

        if (_isFirstRender)
        {
            // Cleared before positioning, so the property setters that call InvalidateCanvas do
            // not run startup positioning again.
            _isFirstRender = false;
            // It's more logical to reset first render (fitting, positioning) here rather than during scene load
            ResetViewCoordsAtStartup();
            SaveContext(); // Scene was loaded without a canvas, so we have to save the context here as well
        }

        // The main canvas draws the scene with the same offsets and scale the control and
        // navigator canvases use.
        _scene?.Paint(e.Surface.Canvas, X, Y, Scale, _canvasWidth, _canvasHeight);
    }

    /// <summary>
    /// Unacked elements are painted on the separate control canvas, which carries the pointer
    /// events and the blink toggle from JS.
    /// </summary>
    private void OnPaintControlSurface(SKPaintSurfaceEventArgs e)
    {
        // Writes the shared size fields too, so whichever canvas painted last sets them.
        var skRect = e.Surface.Canvas.LocalClipBounds;
        _canvasWidth = (int)skRect.Width;
        _canvasHeight = (int)skRect.Height;

        _scene?.PaintUnacked(e.Surface.Canvas, X, Y, Scale, _canvasWidth, _canvasHeight);
    }

    /// <summary>
    /// Pointer and wheel offsets are relative to the control canvas. Client coordinates are used
    /// only to place tooltips and menus.
    /// </summary>
    private void OnWheel(WheelEventArgs e)
    {
        HandlePointerWheelChanged((float)e.OffsetX, (float)e.OffsetY, (float)e.DeltaY);
    }

    private void OnPointerDown(PointerEventArgs e)
    {
        HandlePointerDown((float)e.OffsetX, (float)e.OffsetY, (MouseButtonType)e.Button);
    }

    private async Task OnPointerUp(PointerEventArgs e)
    {
        await HandlePointerUp((float)e.OffsetX, (float)e.OffsetY, (MouseButtonType)e.Button);
    }

    private void OnPointerMove(PointerEventArgs e)
    {
        HandlePointerMoved((float)e.ClientX, (float)e.ClientY, (float)e.OffsetX, (float)e.OffsetY, (MouseButtonType)e.Button);
    }

    private void OnPointerLeave(PointerEventArgs e)
    {
        HandlePointerLeft();
    }

    /// <summary>
    /// The client position places the menu and the offset position finds the element.
    /// </summary>
    private void OnContextMenu(MouseEventArgs e)
    {
        OpenCanvasContextMenu((float)e.ClientX, (float)e.ClientY, (float)e.OffsetX, (float)e.OffsetY);
    }

    private void OnExtraContextMenu(MouseEventArgs e)
    {
        OpenExtraContextMenu((float)e.ClientX, (float)e.ClientY);
    }

    /// <summary>
    /// All three canvases are redrawn together because they share X, Y and Scale.
    /// </summary>
    private void InvalidateCanvas()
    {
        // If the user leaves the page, Invalidate() can cause an exception
        try
        {
            _mainCanvasView?.Invalidate();
            _controlCanvasView?.Invalidate();
            _navigatorCanvasView?.Invalidate();
        }
        catch { }
    }

    /// <summary>
    /// Converts a canvas offset into scene coordinates with the current X or Y and Scale, as
    /// hit-testing needs.
    /// </summary>
    private float CorrectedX(float x)
    {
        return SchemeViewport.GetCorrectedCoord(x, X, Scale);
    }

    private float CorrectedY(float y)
    {
        return SchemeViewport.GetCorrectedCoord(y, Y, Scale);
    }

    /// <summary>
    /// The public zoom and fit methods are bound to SchemeZoomMenu in the toolbar.
    /// </summary>
    public void ZoomIn()
    {
        ZoomUpView();
    }

    public void ZoomOut()
    {
        ZoomDownView();
    }

    /// <summary>
    /// Asks for a step of 1/Scale to reach a scale of 1, so Scale 2.5 asks for 0.4. The result is
    /// still clamped to the configured limits.
    /// </summary>
    public void Zoom1()
    {
        ZoomView(1 / Scale);
    }

    public void FitToWidth()
    {
        FitTo(FitToDimension.Width);
    }

    public void FitToHeight()
    {
        FitTo(FitToDimension.Height);
    }

    public void FitToWindow()
    {
        FitTo(FitToDimension.Window);
    }

    /// <summary>
    /// Scenes with no positive size are left alone. The fitted scale is clamped to the configured
    /// limits and the scene is then centered at that scale.
    /// </summary>
    private void FitTo(FitToDimension dimension)
    {
        if (_scene == null) return;
        if (_scene.SizeX <= 0 || _scene.SizeY <= 0) return;

        var scale = SchemeViewport.GetFitToScale(dimension, _scene.SizeX, _scene.SizeY, _canvasWidth, _canvasHeight);
        Scale = GetNormalizedScale(scale);
        MoveToCenter();
    }

    /// <summary>
    /// Offsets for centering depend on Scale, so this must run after any scale change.
    /// </summary>
    private void MoveToCenter()
    {
        if (_scene == null) return;
        var offsets = SchemeViewport.GetCenteredOffsets(_scene.SizeX, _scene.SizeY, _canvasWidth, _canvasHeight, Scale);
        X = offsets.X;
        Y = offsets.Y;
    }

    /// <summary>
    /// A pan is rejected if nothing of the scene would stay on screen; zoom passes
    /// ignoreScreenLimit so zooming near an edge is not blocked.
    /// </summary>
    private void Move(float x, float y, bool ignoreScreenLimit = false)
    {
        if (_scene == null) return;
        // These locals shadow the X and Y properties; the properties are reached through this.
        var X = this.X + x;
        var Y = this.Y + y;

        // The check uses the proposed offsets at the current Scale and canvas size. When it fails
        // both axes stay put, even when only one would leave the screen.
        if (ignoreScreenLimit || _scene.IsAnythingVisibleOnCanvasScreen(X, Y, Scale, _canvasWidth, _canvasHeight))
        {
            this.X = X;
            this.Y = Y;
        }
    }

    /// <summary>
    /// The point is in scene coordinates. The offsets place it at the canvas center at the current
    /// Scale.
    /// </summary>
    private void CenterViewAtPoint(float x, float y)
    {
        var offsets = SchemeViewport.GetCenteredAtPointOffsets(x, y, _canvasWidth, _canvasHeight, Scale);
        X = offsets.X;
        Y = offsets.Y;
    }

    /// <summary>
    /// The shift is computed so the zoom center keeps its place on screen. ignoreScreenLimit is set
    /// because zooming can legitimately move all content off-screen for a moment.
    /// </summary>
    private void MoveZooming(float scale, float centerX, float centerY)
    {
        var deltaX = SchemeViewport.GetZoomMoveDelta(X, centerX, scale);
        var deltaY = SchemeViewport.GetZoomMoveDelta(Y, centerY, scale);

        Move(deltaX, deltaY, true);
    }

    /// <summary>
    /// A negative center means the canvas center; pointer-based zoom passes the cursor position.
    /// </summary>
    private void ZoomView(float scale, float zoomCenterX = -1f, float zoomCenterY = -1f)
    {
        if (zoomCenterX < 0) zoomCenterX = _canvasWidth / 2f;
        if (zoomCenterY < 0) zoomCenterY = _canvasHeight / 2f;

        // A product landing between 0.90 and 1.10 but not exactly 1 is snapped to exactly 1. For
        // example, Scale 0.85 times 1.2 gives 1.02, so the step becomes 1.2/1.02, about 1.176.
        var sceneScale = Scale * scale;
        // Prevent errors while close to zero or infinite
        if (sceneScale < 1.10f && sceneScale > 0.90f && !sceneScale.Equals(1f)) scale /= sceneScale;

        // NormalizeZoomDelta returns the step actually applied, which keeps the resulting Scale
        // within the configured minimum and maximum.
        var newScale = SchemeViewport.NormalizeZoomDelta(Scale, scale, Infrastructure.SchemeSettings.SchemeMinScale, Infrastructure.SchemeSettings.SchemeMaxScale);
        // The offset shift is applied before Scale changes, since the delta is computed against
        // the current X and Y and the step factor.
        MoveZooming(newScale, zoomCenterX, zoomCenterY);
        Scale *= newScale;
    }

    /// <summary>
    /// Each wheel notch or toolbar click multiplies Scale by 1.2 or by its inverse, so two steps up
    /// from 1 give 1.44.
    /// </summary>
    private void ZoomUpView(float zoomCenterX = -1f, float zoomCenterY = -1f)
    {
        ZoomView(ScaleStep, zoomCenterX, zoomCenterY);
    }

    private void ZoomDownView(float zoomCenterX = -1f, float zoomCenterY = -1f)
    {
        ZoomView(1 / ScaleStep, zoomCenterX, zoomCenterY);
    }

    /// <summary>
    /// A saved context for the same document wins; highlight targets go before the stored
    /// coordinates, and the startup setting is used only without a context.
    /// </summary>
    private void ResetViewCoordsAtStartup()
    {
        // The context is the one SaveContext stored, and it applies only when it belongs to this
        // document.
        var context = Infrastructure.SchemeContext;
        if (context != null && context.DocId == DocId)
        {
            if (context.ElementToHighlight != null)
            {
                TryFocusOnElement(context.ElementToHighlight.Value);
            }
            else if (context.TmAddrToHighlight != null)
            {
                TryFocusOnTmAddr(context.TmAddrToHighlight);
            }
            else
            {
                // Saved coordinates are applied as stored and are not clamped to the scale limits.
                X = context.X;
                Y = context.Y;
                Scale = context.Scale;
            }
        }
        else
        {
            // Overview pages without a matching context always fit the whole scheme.
            if (IsOverview)
            {
                FitToWindow();
                return;
            }
            switch (Infrastructure.SchemeSettings.SchemeStartupLocation)
            {
                case SettingsSchemeStartupLocation.Center:
                    Scale = GetNormalizedScale(1f);
                    MoveToCenter();
                    break;
                case SettingsSchemeStartupLocation.CenterFitToWindow:
                    FitToWindow();
                    break;
                default:
                    // The default branch uses the scheme's own default position and scale, or 0,0
                    // at scale 1 when extra info is missing.
                    X = _schemeExtraInfo?.DefaultX ?? 0f;
                    Y = _schemeExtraInfo?.DefaultY ?? 0f;
                    Scale = GetNormalizedScale(_schemeExtraInfo?.DefaultScale ?? 1f);
                    break;
            }
        }
    }

    private float GetNormalizedScale(float scale)
    {
        return SchemeViewport.GetNormalizedScale(scale, Infrastructure.SchemeSettings.SchemeMinScale,
            Infrastructure.SchemeSettings.SchemeMaxScale);
    }

    #endregion

    #region Panel Commands

    /// <summary>
    /// Last painted canvas size in pixels. Both are 0 until the first paint sets them.
    /// </summary>
    private int _canvasWidth, _canvasHeight;

    /// <summary>
    /// Opens the events archive for every status and analog of the scene. An empty list shows a
    /// toast instead.
    /// </summary>
    public void OpenEventsArchive()
    {
        if (_scene == null) return;
        // Accumulators are not included in the events archive list.
        var addrList = _scene.IndexedTmStatuses.Values.Select(a => a.TmAddr).Concat(_scene.IndexedTmAnalogs.Values.Select(a => a.TmAddr)).ToList();
        if (addrList.Count == 0)
        {
            ShowToast(L.Scheme_NoTags);
            return;
        }
        NavService.OpenEventsArchive(addrList!);
    }

    /// <summary>
    /// Only initialized and unacked statuses and analogs are sent, so nothing already acked is
    /// acknowledged again.
    /// </summary>
    private async Task AckAll()
    {
        if (_scene == null) return;
        await TmService.Ack(
            _scene.IndexedTmStatuses.Values.Where(s => s.IsInit && s.IsUnacked).ToList(),
            _scene.IndexedTmAnalogs.Values.Where(a => a.IsInit && a.IsUnacked).ToList());
    }

    /// <summary>
    /// These toggles flip a scene setting and redraw so the change shows immediately.
    /// </summary>
    private void ToggleHighlightAbnormalStatuses()
    {
        _scene?.ToggleHighlightAbnormalStatusesActive();
        InvalidateCanvas();
    }

    private void ToggleHighlightNormalOffForNonGroundingStatuses()
    {
        _scene?.ToggleHighlightNormalOffForNonGroundingStatusesActive();
        InvalidateCanvas();
    }

    private void ToggleOutputDebugInformation()
    {
        _scene?.ToggleOutputDebugInformation();
        InvalidateCanvas();
    }

    /// <summary>
    /// Flattens the equipment ids of all traces into one highlight list. An empty trace list clears
    /// the highlight instead.
    /// </summary>
    private void HighlightTopologyTrace()
    {
        if (_topologyTraces.Count > 0)
        {
            _scene?.SetTopologyTraceElementsToHighlight(_topologyTraces
                .SelectMany(trace => trace.Equipment)
                .Select(eq => eq.Id)
                .ToList());
        }
        else
        {
            _scene?.ClearTopologyTraceElementsToHighlight();
        }
        InvalidateCanvas();
    }
    
    private void SaveSceneToFile()
    {
        if (_scene == null) return;

        using (var stream = new MemoryStream())
        {
            // A width and height of -1 with origin 0,0 and scale 1 render the whole scene, not the
            // visible fragment.
            _scene.PaintToStream(stream, 0f, 0f, 1f, -1, -1);
            // Both save commands name the file after the document, so the whole scene and a
            // visible fragment produce the same file name.
            JsInterop.SaveContentAsFile($"{_docName}.png", stream.ToArray());
        }
    }

    private void SaveSceneVisibleFragmentToFile()
    {
        if (_scene == null) return;

        using (var stream = new MemoryStream())
        {
            // Renders exactly what the main canvas shows, using the current offsets, scale and
            // canvas size.
            _scene.PaintToStream(stream, X, Y, Scale, _canvasWidth, _canvasHeight);
            JsInterop.SaveContentAsFile($"{_docName}.png", stream.ToArray());
        }
    }

    #endregion

    #region Dialog Commands

    /// <summary>
    /// Used by the tag and binding dialogs. Every dialog closes only when the address was found on
    /// the scene, so on failure the error appears over the open dialog.
    /// </summary>
    private void FocusOnTmAddr(TmAddr tmAddr)
    {
        if (TryFocusOnTmAddr(tmAddr))
        {
            CloseDialogs();
        }
        else
        {
            ShowToastError(L.Scheme_NoTmAddr);
        }
    }

    /// <summary>
    /// Public, and used by the startup positioning to focus a saved address.
    /// </summary>
    public bool TryFocusOnTmAddr(TmAddr addr)
    {
        var element = _scene?.FindElementWithTmAddr(addr);
        return element != null && TryFocusOnElement(element);
    }

    public bool TryFocusOnElement(int id)
    {
        var element = _scene?.FindElementById(id);
        return element != null && TryFocusOnElement(element);
    }

    /// <summary>
    /// Point elements are centered on X,Y; the rest on the midpoint of X1,Y1 and X2,Y2. For
    /// example, a line from (10,20) to (30,60) is centered at (20,40).
    /// </summary>
    private bool TryFocusOnElement(Element element)
    {
        CenterViewAtPoint(element switch
        {
            IXyElement _ => element.X,
            _ => (element.X1 + element.X2) / 2f
        }, element switch
        {
            IXyElement _ => element.Y,
            _ => (element.Y1 + element.Y2) / 2f
        });
        // The focused element is also selected and highlighted. The method always returns true
        // once an element is given.
        LastSelectedElement = element;
        return true;
    }

    #endregion

    #region Explicit Event Handlers

    /// <summary>
    /// Only the left button starts a drag. The press position becomes the reference for the pan
    /// deltas.
    /// </summary>
    private void HandlePointerDown(float x, float y, MouseButtonType mouseButtonType)
    {
        if (mouseButtonType == MouseButtonType.Left)
        {
            _viewDragX = x;
            _viewDragY = y;
        }
    }

    /// <summary>
    /// A press-move-release that dragged the view is treated as a pan, not a click, so no element
    /// action fires.
    /// </summary>
    private async Task HandlePointerUp(float x, float y, MouseButtonType mouseButtonType)
    {
        // Right-clicks are ignored here because the canvas's oncontextmenu handler serves them.
        if (mouseButtonType == MouseButtonType.Right) return;

        if (TryStopDragging()) return;
        if (AreMouseActionsDisabled) return;

        // A click on empty space sets the selection to null, which clears any highlight.
        LastSelectedElement = FindSelectedElement(x, y);
        if (LastSelectedElement == null) return;

        CloseCanvasToolTip();
        await Task.Delay(10); // Yet another Belbeno weirdness: fire click events after mouse up events
        // The first click binding with a value decides the action. Document bindings return even
        // with an empty value, while process, script and hyperlink bindings with an empty value
        // fall through to the next binding.
        foreach (var binding in LastSelectedElement.Bindings)
        {
            switch (binding.BindingType)
            {
                case TobBindingType.DocumentForClickThisTab:
                    if (!string.IsNullOrEmpty(binding.Value))
                    {
                        // Selection is cleared before navigating so the element is not left
                        // highlighted.
                        LastSelectedElement = null;
                        await NavService.OpenDocumentInThisTab(binding.Value);
                    }
                    return;
                case TobBindingType.DocumentForClickNewTab:
                    if (!string.IsNullOrEmpty(binding.Value))
                    {
                        LastSelectedElement = null;
                        await NavService.OpenDocumentInNewTab(binding.Value);
                    }
                    return;
                case TobBindingType.DocumentForClickOverview:
                    if (!string.IsNullOrEmpty(binding.Value))
                    {
                        LastSelectedElement = null;
                        await NavService.OpenDocumentInOverview(binding.Value);
                    }
                    return;
                case TobBindingType.ProcessForClick:
                    if (!string.IsNullOrEmpty(binding.Value))
                    {
                        LastSelectedElement = null;
                        StartProcess(binding.Value);
                        return;
                    }
                    break;
                case TobBindingType.CalcScriptForClick:
                    if (!string.IsNullOrEmpty(binding.Value))
                    {
                        LastSelectedElement = null;
                        InvokeScriptFunction(binding.Value);
                        return;
                    }
                    break;
                case TobBindingType.Hyperlink:
                    if (!string.IsNullOrEmpty(binding.Value))
                    {
                        LastSelectedElement = null;
                        FollowHyperlink(binding.Value);
                        return;
                    }
                    break;
            }
        }
        // With no click binding the main tag decides the dialog, in order status, analog,
        // accumulator, then placards, then adding a ground placard.
        if (LastSelectedElement.MainTmStatus != null)
        {
            OpenTmStatus();
        }
        else if (LastSelectedElement.MainTmAnalog != null)
        {
            OpenTmAnalog();
        }
        else if (LastSelectedElement.MainTmAccum != null)
        {
            OpenTmAccum();
        }
        else if (LastSelectedElement.HasPlacards)
        {
            OpenPlacards(LastSelectedElement);
        }
        else if (LastSelectedElement.IsGroundPermitted && SelectedBindingsMode == SchemeBindingsMode.PortableGround)
        {
            // When validation fails no dialog opens and the element stays selected.
            if (!await PlacardsService.ValidateGroundPlacardForElement(LastSelectedElement)) return;
            OpenSpecificAddPlacard(LastSelectedElement, TmPlacardAction.Ground);
        }
    }

    /// <summary>
    /// Leaving the canvas closes any tooltip and stops its timer.
    /// </summary>
    private void HandlePointerLeft()
    {
        CloseCanvasToolTip();
    }

    private void HandlePointerMoved(float clientX, float clientY, float x, float y, MouseButtonType mouseButtonType)
    {
        // While the left button is held the move pans the view and skips tooltip handling;
        // _isViewPinched blocks panning.
        if (_viewDragX >= 0f && !_isViewPinched && (!_viewDragX.Equals(x) || !_viewDragY.Equals(y)))
        {
            // Move rejects steps that would leave nothing visible, so dragging past the scene's
            // edge stops the pan.
            Move(x - _viewDragX, y - _viewDragY);
            _viewDragX = x;
            _viewDragY = y;
            _isViewDragged = true;
            return;
        }

        // Recorded only when not panning. The tooltip timer hit-tests at this spot.
        _viewMouseX = x;
        _viewMouseY = y;
        HandlePointerMovedToolTip(clientX, clientY);
    }

    /// <summary>
    /// Wheel zoom centers on the pointer. A negative delta, the wheel moving away from the user,
    /// zooms in.
    /// </summary>
    private void HandlePointerWheelChanged(float x, float y, float deltaY)
    {
        if (deltaY < 0) ZoomUpView(x, y);
        else ZoomDownView(x, y);
    }

    private bool _isViewDragged;
    private bool _isViewPinched;

    /// <summary>
    /// Always resets the drag state and reports whether a drag took place, so HandlePointerUp can
    /// tell a pan from a click.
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
        _viewDragX = -1f;
        _viewDragY = -1f;
        _isViewDragged = false;
    }

    /// <summary>
    /// Converts the canvas offsets to scene coordinates and passes Scale along to the scene's
    /// hit-test.
    /// </summary>
    private Element? FindSelectedElement(float x, float y)
    {
        return _scene?.FindElementUnderCursor(CorrectedX(x), CorrectedY(y), Scale);
    }

    /// <summary>
    /// A hyperlink names an element within this scene, which is then focused and selected. No
    /// navigation takes place.
    /// </summary>
    private void FollowHyperlink(string link)
    {
        var element = _scene?.FindElementByHyperlink(link);
        if (element == null)
        {
            ShowToastError(L.Scheme_ErrorNoElementToFollow);
            return;
        }
        TryFocusOnElement(element);
    }

    private void StartProcess(string processInfo)
    {
        // Only http and https arguments are opened, in a new tab; any other process request shows
        // an error.
        var (_, args) = processInfo.SplitFilenameArguments();
        if (args.StartsWith("http://") || args.StartsWith("https://"))
            NavService.OpenRemoteUrlInNewTab(args);
        else ShowToastError(L.Scheme_ErrorCannotStartProcess);
    }

    /// <summary>
    /// Called when the trace panel closes. Clearing the list and rehighlighting removes the trace
    /// highlight from the scene.
    /// </summary>
    private void ClearTopologyTrace()
    {
        _topologyTraces.Clear();
        HighlightTopologyTrace();
    }

    private async Task RequestTopologyTrace(Element element, TmTopologyTraceType type)
    {
        if (element.Tob == null || !element.Tob.IsInit) return;

        // By design we display one trace at a time and we always clear the previous request
        _topologyTraces.Clear();

        try
        {
            var traces = await Api.GetModelTopologyTrace(element.Tob, type);
            // When this call is complete, the trace is composed of equipment clones without data enrichment

            foreach (var trace in traces)
            {
                // Each trace's equipment is enriched in a separate request, one after another,
                // before the traces are published.
                await Api.UpdateModelEquipmentInfo(trace.Equipment);
            }

            // Traces are added only after every enrichment succeeds, so a failure leaves the list
            // empty after the earlier Clear.
            _topologyTraces.AddRange(traces);
            _topologyTraceType = type;
            return;
        }
        catch (Exception ex)
        {
            ShowToastError(String.Format(L.Scheme_TopologyError, ex.Message));
            _topologyTraceType = default;
            return;
        }
        finally
        {
            // Runs on both success and failure, so the scene shows either the new trace or no
            // trace.
            HighlightTopologyTrace();
        }
    }

    #endregion

    #region Periodic Updates

    /// <summary>
    /// Fire-and-forget loop; disposing the timer in StopUpdateServices makes WaitForNextTickAsync
    /// return false and ends it.
    /// </summary>
    private async void RunMainUpdateTimer()
    {
        // The loop waits on its own local reference, so it ends when that timer instance is
        // disposed, regardless of what the field holds later.
        var timer = new PeriodicTimer(_mainUpdateInterval);
        _mainUpdateTimer = timer;
        while (await timer.WaitForNextTickAsync())
        {
            // Values come first, then the script sees them, then a redraw happens if either of
            // them flagged a change.
            await UpdateTelemetry();
            InvokeScriptUpdate();
            InvalidateCanvasAfterUpdateIfNeeded();
        }
    }

    private async void RunExtraUpdateTimer()
    {
        var timer = new PeriodicTimer(_extraUpdateInterval);
        _extraUpdateTimer = timer;
        while (await timer.WaitForNextTickAsync())
        {
            // Topology and placards refresh once per minute tick, before the tag info counter is
            // checked.
            await UpdateModelTopology();
            await UpdatePlacardsAndPermittedGrounds();

            // Every minute topology and placards refresh; telemetry info refreshes once the
            // counter reaches the configured number of minutes. For example, a 5 gives one refresh
            // per five ticks.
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
    }

    private async void RunScriptTickTimer()
    {
        // No tick timer is started unless the scene's script asks for ticks.
        if (_scene?.IsScriptTickEnabled != true) return;
        // Unlike the other loops, this one awaits the field directly.
        _scriptTickTimer = new PeriodicTimer(_scriptTickInterval);
        while (await _scriptTickTimer.WaitForNextTickAsync())
        {
            InvokeScriptTick();
            InvalidateCanvasAfterUpdateIfNeeded();
        }
    }

    /// <summary>
    /// Used when leaving retro mode: all values are reread, not only changed ones, to replace retro
    /// values.
    /// </summary>
    private async Task ForceUpdateAll()
    {
        // Values, the script update and the redraw go first, so the view leaves retro values as
        // soon as possible. Topology and placards follow.
        await ForceUpdateTelemetry();
        InvokeScriptUpdate();
        InvalidateCanvasAfterUpdateIfNeeded();
        await UpdateModelTopology();
        await UpdatePlacardsAndPermittedGrounds();
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// In retro mode live updates stay off, so the timers would not overwrite historical values.
    /// </summary>
    private void StartUpdateServices()
    {
        // StartUpdateServices does not stop earlier timers itself; callers stop services first so
        // two loops of the same timer never run at once.
        if (_isRetroMode) return;

        // Subscriptions are added on every start, which is why every start must be paired with
        // StopUpdateServices.
        EventBus.Subscribe<TopologyChangedEvent>(UpdateModelTopology);
        EventBus.Subscribe<PlacardsChangedEvent>(UpdatePlacardsAndPermittedGrounds);
        RunMainUpdateTimer();
        RunExtraUpdateTimer();
        RunScriptTickTimer();
    }

    private void StopUpdateServices()
    {
        // Disposing a PeriodicTimer makes a pending WaitForNextTickAsync return false. A loop that
        // is already inside an update finishes that iteration first.
        _mainUpdateTimer?.Dispose();
        _extraUpdateTimer?.Dispose();
        _scriptTickTimer?.Dispose();
        EventBus.Unsubscribe<TopologyChangedEvent>(UpdateModelTopology);
        EventBus.Unsubscribe<PlacardsChangedEvent>(UpdatePlacardsAndPermittedGrounds);
    }

    /// <summary>
    /// Position is saved for the next visit; ResetViewCoordsAtStartup restores it only for the same
    /// DocId.
    /// </summary>
    private void SaveContext()
    {
        // Stores a new context object with the current view, which ResetViewCoordsAtStartup reads
        // when this document is next shown.
        Infrastructure.SchemeContext = new SchemeContext
        {
            DocId = DocId,
            Name = _docName,
            PageId = PageId,
            X = X,
            Y = Y,
            Scale = Scale
        };
    }

    /// <summary>
    /// Timers and subscriptions are stopped first so no tick reaches the scene while it is being
    /// disposed.
    /// </summary>
    private void CleanupCurrentState()
    {
        StopUpdateServices();

        // The tooltip timer belongs to the old scene. Loading creates a new one at its end.
        _elementToolTipTimer?.Dispose();

        // Unsubscribed under the same setting check used when subscribing.
        if (Infrastructure.SchemeSettings.SchemeUnackedStyle.IsBlinking())
            EventBus.Unsubscribe<BlinkEvent>(UpdateBlinkPhase);
        EventBus.Unsubscribe<ServerReconnectEvent>(CreateTelemetrySetsOnServerReconnect);
        // Not awaited; deletion of the server-side sets continues after the scene is disposed.
        DeleteTelemetrySets();

        if (_scene != null)
        {
            _scene.TmStatusChanged -= OnSceneTmStatusChanged;
            _scene.TmAnalogChanged -= OnSceneTmAnalogChanged;
            _scene.TobChanged -= OnSceneTobChanged;

            // We have to clear these to ensure that Scene can be disposed.
            if (_scene.IsScriptInit())
            {
                _scene.ScriptMessageLogged -= AddScriptMessageToLog;
                _scene.ScriptPropertyChanged -= ScriptPropertyChanged;
            }
            _scene.Dispose();
        }
    }

    /// <summary>
    /// The context is saved before cleanup, while X, Y and Scale still describe the last view.
    /// </summary>
    public void Dispose()
    {
        SaveContext();
        CleanupCurrentState();
    }

    /// <summary>
    /// Entering retro mode stops live updates and clears placards, permitted grounds and topology,
    /// since only telemetry is loaded for past times.
    /// </summary>
    private async Task ToggleRetroMode()
    {
        if (_scene == null) return;

        // Flipped first, so StartUpdateServices, which checks the flag, does nothing while retro
        // mode is on.
        _isRetroMode = !_isRetroMode;

        // Live updates resume only after a full refresh has replaced the retro values.
        if (_isRetroMode)
        {
            StopUpdateServices();
            _scene.ClearPlacards();
            _scene.ClearPermittedGrounds();
            _scene.ClearAllElementsTopology();
            await UpdateRetroModeTelemetry();
        }
        else
        {
            await ForceUpdateAll();
            StartUpdateServices();
        }
    }

    /// <summary>
    /// Fills every indexed tag with its value at _retroModeTime and then redraws.
    /// </summary>
    private async Task UpdateRetroModeTelemetry()
    {
        if (_scene == null) return;

        await Api.UpdateTelemetryValuesFromRetro(
            _scene.IndexedTmStatuses.Values.ToList(),
            _scene.IndexedTmAnalogs.Values.ToList(),
            _scene.IndexedTmAccums.Values.ToList(),
            _retroModeTime);

        InvalidateCanvas();
    }
    
    /// <summary>
    /// Called by SchemeRetroFilter. Each new time replaces the shown values at once.
    /// </summary>
    private async Task OnRetroModeTimeChanged(DateTime newTime)
    {
        _retroModeTime = newTime;
        await UpdateRetroModeTelemetry();
    }

    #endregion

    #region Script

    private async Task InitializeScript(Scene scene)
    {
        // Fetch errors are swallowed and the scene then runs without a script.
        string content;
        bool isContent;
        try
        {
            (content, isContent) = await Api.GetDocumentCalcScript(DocId);
        }
        catch
        {
            return;
        }

        // A missing or empty script leaves the scene without a script engine; a failed fetch also
        // returns quietly.
        if (!isContent || string.IsNullOrEmpty(content)) return;

        // The log setting is read once per script initialization, so changing it later has no
        // effect on this scene.
        _isScriptLogAllowed = Infrastructure.UserSettings.IsCalcScriptLogAllowed;
        scene.ScriptMessageLogged += AddScriptMessageToLog;
        scene.ScriptPropertyChanged += ScriptPropertyChanged;
        // Handlers are attached before the engine starts, so messages logged during initialization
        // are not lost.
        scene.InitScriptEngine(Infrastructure, Api, content);

        // Handlers are detached when the engine did not initialize, so CleanupCurrentState's
        // IsScriptInit check stays consistent with what is attached.
        if (!scene.IsScriptInit())
        {
            scene.ScriptMessageLogged -= AddScriptMessageToLog;
            scene.ScriptPropertyChanged -= ScriptPropertyChanged;
        }
    }

    /// <summary>
    /// These wrappers do nothing while no scene is loaded.
    /// </summary>
    private void InvokeScriptUpdate()
    {
        _scene?.InvokeScriptUpdate();
    }

    private void InvokeScriptTick()
    {
        _scene?.InvokeScriptTick();
    }

    private void InvokeScriptFunction(string functionInfo)
    {
        _scene?.InvokeScriptFunction(functionInfo);
    }

    /// <summary>
    /// Logs the change when logging is allowed and flags a redraw, which happens on the next main
    /// or tick loop iteration.
    /// </summary>
    private void ScriptPropertyChanged(Element element, (string Name, string NewValue) property)
    {
        AddScriptMessageToLog(string.Format(L.Scheme__CalcScript_PropertyChanged, property.Name, property.NewValue, element.Id));
        _scriptPropertyChanged = true;
    }

    /// <summary>
    /// Script messages reach Serilog only when the user setting allowed it at initialization.
    /// </summary>
    private void AddScriptMessageToLog(string message)
    {
        if (!_isScriptLogAllowed) return;
        Serilog.Log.Information(L.Scheme__CalcScript_LogItem, message);
    }

    #endregion

    #region Search

    /// <summary>
    /// Results are replaced, not merged. The index is reset to 0, so nothing is focused until
    /// SearchNext runs.
    /// </summary>
    private void UpdateSearchResults(SearchInput input)
    {
        if (_scene == null) return;

        var results = _scene.FindElementsBySearch(input.SearchText, input.IsCaseSensitive, input.IsWholeWord);
        SearchResults.Clear();
        SearchResults.AddRange(results);

        CurrentSearchResultIndex = 0;
    }

    public void SearchNext()
    {
        if (SearchResults.Count == 0)
        {
            ShowToast(L.Scheme__Search_Empty);
            return;
        }

        // CurrentSearchResultIndex is 1-based for display, 0 meaning no result shown yet;
        // NextIndex works on the 0-based value. For example, from 0 with 3 results it goes to 1,
        // the first result.
        CurrentSearchResultIndex = (CurrentSearchResultIndex - 1).NextIndex(SearchResults.Count) + 1;
        // Index 1 maps to list position 0. ElementAtOrDefault guards the lookup, and a result
        // without an element does nothing.
        var element = SearchResults.ElementAtOrDefault(CurrentSearchResultIndex - 1)?.Element;
        if (element == null) return;

        TryFocusOnElement(element);
    }

    #endregion

    #region Tool Tip

    /// <summary>
    /// Moving within the element whose tooltip is open keeps the tooltip and the timer; leaving it
    /// closes the tooltip and rearms the timer.
    /// </summary>
    private void HandlePointerMovedToolTip(float tooltipX, float tooltipY)
    {
        // The hit-test uses the offsets recorded just before this call, so the open tooltip closes
        // only when the pointer reaches a different element or empty space.
        if (_elementToolTip != null && !TryCloseCanvasToolTip(FindSelectedElement(_viewMouseX, _viewMouseY))) return;

        _tooltipMouseX = tooltipX;
        _tooltipMouseY = tooltipY;

        // Each move restarts the 1000 ms delay, so the tooltip shows only after the pointer rests.
        _elementToolTipTimer?.StopTimer();
        _elementToolTipTimer?.StartTimer(ToolTipTimeout);
    }

    /// <summary>
    /// Runs on a System.Threading.Timer callback, off the render flow, and uses the last pointer
    /// position, not the one from when the timer was armed.
    /// </summary>
    private void ElementToolTipTick(object? state)
    {
        var element = FindSelectedElement(_viewMouseX, _viewMouseY);
        if (element == null) return;

        OpenCanvasToolTip(element);
    }

    /// <summary>
    /// Returns false when the pointer is still over the element whose tooltip is open, leaving it
    /// unchanged. Otherwise it closes the tooltip and reports true.
    /// </summary>
    private bool TryCloseCanvasToolTip(Element? element)
    {
        if (_elementToolTip == element) return false;

        _elementToolTip = null;
        DoCloseToolTip();
        return true;
    }

    /// <summary>
    /// Unlike TryCloseCanvasToolTip, this also stops the timer, so no tooltip appears after a
    /// click, a menu action or leaving the canvas.
    /// </summary>
    private void CloseCanvasToolTip()
    {
        _elementToolTipTimer?.StopTimer();
        _elementToolTip = null;
        DoCloseToolTip();
    }

    /// <summary>
    /// Elements that fail IsToolTipApplicable get no tooltip. The position is frozen at the
    /// pointer's client coordinates from the last move.
    /// </summary>
    private void OpenCanvasToolTip(Element element)
    {
        if (!IsToolTipApplicable(element)) return;

        _elementToolTip = element;
        _tooltipX = _tooltipMouseX;
        _tooltipY = _tooltipMouseY;
        DoOpenToolTip(IsToolTipClickable(element));
    }

    /// <summary>
    /// Only elements with a tob name, a main tag, click bindings, tech parameter bindings or
    /// placards get a tooltip.
    /// </summary>
    private static bool IsToolTipApplicable(Element element)
    {
        return (!string.IsNullOrEmpty(element.Tob?.Name) || // Will open Tm list
            element.HasMainTmTag || element.HasDocumentForClickBinding || element.HasScriptForClickBinding || element.HasHyperlinkBinding ||
            element.TechParamBindings.Count > 0 || element.HasPlacards); // Will open the Bindings dialog
    }

    /// <summary>
    /// Script click bindings get a tooltip but not the clickable cursor.
    /// </summary>
    private static bool IsToolTipClickable(Element element)
    {
        return (element.HasMainTmTag || element.HasDocumentForClickBinding || element.HasHyperlinkBinding);
    }

    /// <summary>
    /// Only clickable elements change the cursor. StateHasChanged re-renders the tooltip with the
    /// new element and position.
    /// </summary>
    private void DoOpenToolTip(bool isClickable)
    {
        if (isClickable) JsInterop.SetCanvasCursorClickable(_randomIdForJsInterop);
        StateHasChanged(); // Triggers re-rendering of SchemeTooltip
    }

    /// <summary>
    /// The cursor is always reset on close, whether or not it was changed.
    /// </summary>
    private void DoCloseToolTip()
    {
        JsInterop.ClearCanvasCursor(_randomIdForJsInterop);
        StateHasChanged(); // Triggers re-rendering of SchemeTooltip
    }

    #endregion

    #region Layout

    /// <summary>
    /// While busy only the indicator renders; canvases and handlers do not exist until loading
    /// finishes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isBusy)
        {
            builder.OpenComponent<BusyIndicator>(0);
            builder.AddComponentParameter(1, "BusyContent", _busyContent);
            builder.CloseComponent();
            return;
        }

        // The toolbar renders into the named "toolbar" section elsewhere in the layout, and only
        // for non-overview pages.
        if (!IsOverview)
        {
            builder.OpenComponent<SectionContent>(2);
            builder.AddComponentParameter(3, "SectionName", "toolbar");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)RenderToolbar);
            builder.CloseComponent();
        }

        // Both menus render always, so their component references are captured before the first
        // right-click.
        RenderContextMenu(builder, 5, _contextMenuItems, HandleContextMenuCommand, menu => _contextMenu = menu);
        RenderContextMenu(builder, 6, _extraContextMenuItems, HandleExtraContextMenuCommand, menu => _extraContextMenu = menu);

        // Canvases render even on overview pages. Only the navigator, panels and toolbar depend on
        // the page type.
        RenderCanvases(builder, 7);

        if (IsNavigatorVisible)
        {
            RenderNavigator(builder, 8);
        }

        if (!IsOverview)
        {
            RenderPanels(builder, 9);
        }

        // Every dialog is always in the tree, and its Visible flag decides whether it shows.
        RenderDialogs(builder, 10);

        // Always rendered. A null Element shows no tooltip.
        builder.OpenComponent<SchemeTooltipDialog>(11);
        builder.AddComponentParameter(12, "Id", _randomIdForJsInterop);
        builder.AddComponentParameter(13, "Element", _elementToolTip);
        builder.AddComponentParameter(14, "X", _tooltipX);
        builder.AddComponentParameter(15, "Y", _tooltipY);
        builder.CloseComponent();

        // Warnings are always rendered with a Visible flag. The telemetry info warning has no
        // second line.
        RenderWarning(builder, 16, _isRetroMode,
            L.SchemeSvg__RetroMode_WarningRetro, L.SchemeSvg__RetroMode_WarningNoPlacardsTopology);
        RenderWarning(builder, 17, _isPlacardPanMode,
            L.Scheme__PlacardPanMode_WarningPanMode, L.Scheme__PlacardPanMode_WarningUpdateStopped);
        RenderWarning(builder, 18, _isTelemetryInfoLoading,
            L.Scheme__TelemetryInfoLoading, null);
    }

    /// <summary>
    /// Sequence numbers run in fixed order, as the render tree builder requires for diffing.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ButtonToolbarIconBelbeno>(0);
        builder.AddComponentParameter(1, "Glyph", BelbenoGlyph.OpenMenu);
        builder.AddComponentParameter(2, "title", L.SchemeSvg__ExtraMenu_Toggle);
        builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExtraContextMenu));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ml-8");
        builder.OpenComponent<SchemeZoomMenu>(6);
        builder.AddComponentParameter(7, "OnZoomIn", EventCallback.Factory.Create(this, ZoomIn));
        builder.AddComponentParameter(8, "OnZoomOut", EventCallback.Factory.Create(this, ZoomOut));
        builder.AddComponentParameter(9, "OnZoom1", EventCallback.Factory.Create(this, Zoom1));
        builder.AddComponentParameter(10, "OnFitToWidth", EventCallback.Factory.Create(this, FitToWidth));
        builder.AddComponentParameter(11, "OnFitToHeight", EventCallback.Factory.Create(this, FitToHeight));
        builder.AddComponentParameter(12, "OnFitToWindow", EventCallback.Factory.Create(this, FitToWindow));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<SchemeSearch>(13);
        builder.AddComponentParameter(14, "OnSearchInputChanged", EventCallback.Factory.Create<SearchInput>(this, UpdateSearchResults));
        builder.AddComponentParameter(15, "OnSearchNext", EventCallback.Factory.Create(this, SearchNext));
        builder.AddComponentParameter(16, "CurrentIndex", CurrentSearchResultIndex);
        builder.AddComponentParameter(17, "TotalCount", SearchResults.Count);
        builder.CloseComponent();

        builder.OpenComponent<ButtonToolbarIconTelerik>(18);
        builder.AddComponentParameter(19, "Glyph", SvgIcon.Overlap);
        builder.AddComponentParameter(20, "title", L.Scheme__Navigator_Toggle);
        builder.AddComponentParameter(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavigator));
        builder.CloseComponent();

        builder.OpenComponent<ButtonToolbarIconBelbeno>(22);
        builder.AddComponentParameter(23, "Glyph", BelbenoGlyph.OpenNearestEvents);
        builder.AddComponentParameter(24, "title", L.Scheme__RetroMode_Toggle);
        builder.AddComponentParameter(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleRetroMode));
        builder.CloseComponent();

        builder.OpenComponent<SchemePagesMenu>(26);
        builder.AddComponentParameter(27, "PagesNames", _pagesNames);
        builder.AddComponentParameter(28, "DocId", DocId);
        builder.CloseComponent();

        // True when no scene is loaded or the scene has no telemetry, which disables the archive
        // and ack buttons.
        var hasNoTelemetry = _scene?.HasTelemetry != true;

        builder.OpenComponent<ButtonToolbarIconBelbeno>(29);
        builder.AddComponentParameter(30, "Glyph", BelbenoGlyph.OpenEventsArchive);
        builder.AddComponentParameter(31, "title", L.Scheme__Toolbar_OpenEventsArchive);
        builder.AddComponentParameter(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEventsArchive));
        // The archive button is also disabled in the standalone layout.
        builder.AddComponentParameter(33, "disabled", IsStandaloneLayout || hasNoTelemetry);
        builder.AddComponentParameter(34, "class", "ml-4");
        builder.CloseComponent();

        builder.OpenComponent<ButtonToolbarIconBelbeno>(35);
        builder.AddComponentParameter(36, "Glyph", BelbenoGlyph.Ack);
        builder.AddComponentParameter(37, "title", L.Scheme__Toolbar_AckAll);
        builder.AddComponentParameter(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AckAll));
        // Ack all requires the manual ack permission as well as telemetry.
        builder.AddComponentParameter(39, "disabled", !Infrastructure.CanUser(UserPermissions.TmTagManualAck) || hasNoTelemetry);
        builder.AddComponentParameter(40, "class", "ml-4");
        builder.CloseComponent();
    }

    /// <summary>
    /// Wrapping in a region lets the same helper render two menus with inner sequence numbers
    /// starting at 0.
    /// </summary>
    private void RenderContextMenu(RenderTreeBuilder builder, int sequence, List<ContextMenuItem> items,
        Action<ContextMenuItem> onClick, Action<Telerik.Blazor.Components.TelerikContextMenu<ContextMenuItem>> captureReference)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Telerik.Blazor.Components.TelerikContextMenu<ContextMenuItem>>(0);
        builder.AddComponentParameter(1, "Data", items);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<ContextMenuItem>(this, onClick));
        // The reference is reassigned on each render, so the menu fields always point at the live
        // component.
        builder.AddComponentReferenceCapture(3, value => captureReference((Telerik.Blazor.Components.TelerikContextMenu<ContextMenuItem>)value));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The right-click handler sits on the wrapping div, so a right-click anywhere over either
    /// canvas opens the element menu.
    /// </summary>
    private void RenderCanvases(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full h-full overflow-hidden relative");
        builder.AddAttribute(2, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnContextMenu));
        // The browser menu is suppressed so the right-click opens the element context menu
        // instead.
        builder.AddEventPreventDefaultAttribute(3, "oncontextmenu", true);

        builder.OpenComponent<SKCanvasView>(4);
        builder.AddComponentParameter(5, "class", "scheme-main-canvas");
        // With IgnorePixelScaling the canvas works in CSS pixels, which matches the pointer
        // offsets used for hit-testing.
        builder.AddComponentParameter(6, "IgnorePixelScaling", true);
        builder.AddComponentParameter(7, "OnPaintSurface", (Action<SKPaintSurfaceEventArgs>)OnPaintMainSurface);
        builder.AddComponentReferenceCapture(8, value => _mainCanvasView = (SKCanvasView)value);
        builder.CloseComponent();

        // The control canvas is stacked over the main one and takes all pointer input; its id is
        // what the JS interop calls address.
        builder.OpenComponent<SKCanvasView>(9);
        builder.AddComponentParameter(10, "id", "canvas-" + _randomIdForJsInterop);
        builder.AddComponentParameter(11, "class", "scheme-control-canvas touch-none");
        // Drawn at 60 percent opacity over the main canvas.
        builder.AddComponentParameter(12, "style", "opacity: 0.6");
        builder.AddComponentParameter(13, "IgnorePixelScaling", true);
        builder.AddComponentParameter(14, "OnPaintSurface", (Action<SKPaintSurfaceEventArgs>)OnPaintControlSurface);
        builder.AddComponentParameter(15, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnWheel));
        builder.AddComponentParameter(16, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerDown));
        builder.AddComponentParameter(17, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerMove));
        builder.AddComponentParameter(18, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
        builder.AddComponentParameter(19, "onpointerleave", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerLeave));
        builder.AddComponentReferenceCapture(20, value => _controlCanvasView = (SKCanvasView)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The navigator canvas takes its width and height from the size computed in
    /// UpdateNavigatorSizeBasedOnScene.
    /// </summary>
    private void RenderNavigator(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "absolute z-10 bg-popup-bg/95 rounded shadow border " + NavigatorLocationClass);

        builder.OpenComponent<SKCanvasView>(2);
        builder.AddComponentParameter(3, "IgnorePixelScaling", true);
        builder.AddComponentParameter(4, "OnPaintSurface", (Action<SKPaintSurfaceEventArgs>)OnPaintNavigatorSurface);
        builder.AddComponentParameter(5, "width", NavigatorWidth);
        builder.AddComponentParameter(6, "height", NavigatorHeight);
        builder.AddComponentParameter(7, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnNavigatorWheel));
        builder.AddComponentParameter(8, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnNavigatorPointerDown));
        builder.AddComponentParameter(9, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnNavigatorPointerMove));
        builder.AddComponentParameter(10, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnNavigatorPointerUp));
        builder.AddComponentReferenceCapture(11, value => _navigatorCanvasView = (SKCanvasView)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The retro filter and the placard pan panel share the top-right corner, and each shows only
    /// while its own flag is on.
    /// </summary>
    private void RenderPanels(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "absolute right-[8px] top-[8px]");
        builder.OpenComponent<SchemeRetroFilter>(2);
        builder.AddComponentParameter(3, "IsVisible", _isRetroMode);
        builder.AddComponentParameter(4, "RetroModeTime", _retroModeTime);
        builder.AddComponentParameter(5, "RetroModeTimeChanged", EventCallback.Factory.Create<DateTime>(this, OnRetroModeTimeChanged));
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, ToggleRetroMode));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "absolute right-[8px] top-[8px]");
        builder.OpenComponent<SchemePlacardPan>(9);
        builder.AddComponentParameter(10, "IsVisible", _isPlacardPanMode);
        builder.AddComponentParameter(11, "OnMovePlacardLeft", EventCallback.Factory.Create(this, MovePlacardLeft));
        builder.AddComponentParameter(12, "OnMovePlacardRight", EventCallback.Factory.Create(this, MovePlacardRight));
        builder.AddComponentParameter(13, "OnMovePlacardUp", EventCallback.Factory.Create(this, MovePlacardUp));
        builder.AddComponentParameter(14, "OnMovePlacardDown", EventCallback.Factory.Create(this, MovePlacardDown));
        builder.AddComponentParameter(15, "OnSaveChanges", EventCallback.Factory.Create(this, SaveMovedPlacard));
        builder.AddComponentParameter(16, "OnDiscardChanges", EventCallback.Factory.Create(this, ResetMovedPlacard));
        builder.CloseComponent();
        builder.CloseElement();

        // Mode buttons render only when PrepareBindingsModesButtons offered modes, so they never
        // show on overview pages.
        if (_bindingsModes.Count > 0)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "absolute left-[8px] bottom-[8px] flex space-x-2");
            foreach (var mode in _bindingsModes)
            {
                builder.OpenComponent<ButtonToggleNonTransparent>(19);
                builder.AddComponentParameter(20, "IsSelected", mode == SelectedBindingsMode);
                // mode is the foreach variable, so each lambda captures its own mode value.
                builder.AddComponentParameter(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectedBindingsMode = mode));
                builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, mode.ToDisplayName())));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        // The trace panel always renders. SchemeTopologyTrace receives the current traces and
        // their type.
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "absolute right-[8px] top-[8px] bottom-[8px]");
        builder.OpenComponent<SchemeTopologyTrace>(25);
        builder.AddComponentParameter(26, "TraceType", _topologyTraceType);
        builder.AddComponentParameter(27, "Traces", _topologyTraces);
        builder.AddComponentParameter(28, "OnClose", EventCallback.Factory.Create(this, ClearTopologyTrace));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void RenderDialogs(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        // The visibleChanged lambda writes the flag back when the dialog closes itself, for
        // example through an overlay click.
        RenderDialog(builder, 0, _isDialogTmStatusVisible, value => _isDialogTmStatusVisible = value, content =>
        {
            content.OpenComponent<SchemeTmStatusDialog>(0);
            content.AddComponentParameter(1, "TmStatus", _dialogTmStatus);
            content.AddComponentParameter(2, "Tob", _dialogTob);
            content.AddComponentParameter(3, "ModelBindings", _dialogTmStatusBindings);
            content.AddComponentParameter(4, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 1, _isDialogTmAnalogVisible, value => _isDialogTmAnalogVisible = value, content =>
        {
            content.OpenComponent<SchemeTmAnalogDialog>(0);
            content.AddComponentParameter(1, "TmAnalog", _dialogTmAnalog);
            content.AddComponentParameter(2, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 2, _isDialogTmAccumVisible, value => _isDialogTmAccumVisible = value, content =>
        {
            content.OpenComponent<SchemeTmAccumDialog>(0);
            content.AddComponentParameter(1, "TmAccum", _dialogTmAccum);
            content.AddComponentParameter(2, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 3, _isDialogBindingsVisible, value => _isDialogBindingsVisible = value, content =>
        {
            content.OpenComponent<SchemeBindingsDialog>(0);
            content.AddComponentParameter(1, "Bindings", _dialogBindings);
            // The bindings dialog gets the current mode, so it can present bindings for the
            // selected mode.
            content.AddComponentParameter(2, "Mode", SelectedBindingsMode);
            content.AddComponentParameter(3, "OnTmAddrFocusRequested", EventCallback.Factory.Create<TmAddr>(this, FocusOnTmAddr));
            content.AddComponentParameter(4, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 4, _isDialogPlacardsVisible, value => _isDialogPlacardsVisible = value, content =>
        {
            content.OpenComponent<SchemePlacardsDialog>(0);
            content.AddComponentParameter(1, "Element", _dialogElement);
            content.AddComponentParameter(2, "OnPlacardsAddRequested", EventCallback.Factory.Create(this, OpenPlacardsAdd));
            content.AddComponentParameter(3, "OnPlacardsEditRequested", EventCallback.Factory.Create<ElementPlacard>(this, OpenPlacardsEdit));
            // Moving a placard hides the list and enters pan mode through StartMovingPlacard.
            content.AddComponentParameter(4, "OnPlacardsMoveRequested", EventCallback.Factory.Create<ElementPlacard>(this, StartMovingPlacard));
            content.AddComponentParameter(5, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 5, _isDialogPlacardsAddVisible, value => _isDialogPlacardsAddVisible = value, content =>
        {
            content.OpenComponent<SchemePlacardsAddDialog>(0);
            content.AddComponentParameter(1, "Element", _dialogElement);
            content.AddComponentParameter(2, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 6, _isDialogPlacardsAddSpecificVisible, value => _isDialogPlacardsAddSpecificVisible = value, content =>
        {
            content.OpenComponent<SchemePlacardsAddSpecificDialog>(0);
            content.AddComponentParameter(1, "Element", _dialogElement);
            content.AddComponentParameter(2, "PlacardsAction", _dialogAction);
            content.AddComponentParameter(3, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 7, _isDialogPlacardsEditVisible, value => _isDialogPlacardsEditVisible = value, content =>
        {
            content.OpenComponent<SchemePlacardsEditDialog>(0);
            content.AddComponentParameter(1, "Element", _dialogElement);
            content.AddComponentParameter(2, "Placard", _dialogPlacard);
            content.AddComponentParameter(3, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 8, _isDialogTmStatusesVisible, value => _isDialogTmStatusesVisible = value, content =>
        {
            content.OpenComponent<SchemeTmStatusesDialog>(0);
            content.AddComponentParameter(1, "TmStatuses", _dialogTmStatuses);
            content.AddComponentParameter(2, "OnTmAddrFocusRequested", EventCallback.Factory.Create<TmAddr>(this, FocusOnTmAddr));
            content.AddComponentParameter(3, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 9, _isDialogTmAnalogsVisible, value => _isDialogTmAnalogsVisible = value, content =>
        {
            content.OpenComponent<SchemeTmAnalogsDialog>(0);
            content.AddComponentParameter(1, "TmAnalogs", _dialogTmAnalogs);
            content.AddComponentParameter(2, "OnTmAddrFocusRequested", EventCallback.Factory.Create<TmAddr>(this, FocusOnTmAddr));
            content.AddComponentParameter(3, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 10, _isDialogTmAccumsVisible, value => _isDialogTmAccumsVisible = value, content =>
        {
            content.OpenComponent<SchemeTmAccumsDialog>(0);
            content.AddComponentParameter(1, "TmAccums", _dialogTmAccums);
            content.AddComponentParameter(2, "OnTmAddrFocusRequested", EventCallback.Factory.Create<TmAddr>(this, FocusOnTmAddr));
            content.AddComponentParameter(3, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 11, _isDialogTmTagListVisible, value => _isDialogTmTagListVisible = value, content =>
        {
            content.OpenComponent<SchemeTmTagListDialog>(0);
            content.AddComponentParameter(1, "TmTagList", _dialogTmTagList);
            content.AddComponentParameter(2, "OnTmAddrFocusRequested", EventCallback.Factory.Create<TmAddr>(this, FocusOnTmAddr));
            content.AddComponentParameter(3, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        RenderDialog(builder, 12, _isDialogTmAlarmsVisible, value => _isDialogTmAlarmsVisible = value, content =>
        {
            content.OpenComponent<SchemeTmAlarmAnalogDialog>(0);
            content.AddComponentParameter(1, "TmAnalog", _dialogTmAlarmsAnalog);
            content.AddComponentParameter(2, "OnCloseRequested", EventCallback.Factory.Create(this, CloseDialogs));
            content.CloseComponent();
        });

        builder.CloseRegion();
    }

    /// <summary>
    /// Each dialog is wrapped in its own region, so sequence numbers restart at 0 inside and do not
    /// clash between dialogs.
    /// </summary>
    private void RenderDialog(RenderTreeBuilder builder, int sequence, bool isVisible, Action<bool> visibleChanged, RenderFragment childContent)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DialogWindow>(0);
        builder.AddComponentParameter(1, "CloseOnOverlayClick", true);
        builder.AddComponentParameter(2, "Visible", isVisible);
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visibleChanged));
        builder.AddComponentParameter(4, "ChildContent", childContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// With a null second line no line break is emitted, so the warning has a single line.
    /// </summary>
    private static void RenderWarning(RenderTreeBuilder builder, int sequence, bool isVisible, string firstLine, string? secondLine)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SchemeCenteredWarningMessage>(0);
        builder.AddComponentParameter(1, "Visible", isVisible);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, firstLine);
            if (secondLine != null)
            {
                content.AddMarkupContent(1, "<br>");
                content.AddContent(2, secondLine);
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    #endregion
}
