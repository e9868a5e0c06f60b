/*
 * Loads an SVG document by id into a scene and paints it on a Skia canvas with pointer pan, wheel
 * zoom, hover tooltips and click-through links. Load first runs Cleanup, parses the content, hooks
 * the status and analog change events, creates named sets for the scene's telemetry and reads them
 * once before publishing the scene. An update timer, at the scene's interval or 1000 ms, reads the
 * changed values and, after a change event, updates the elements and repaints. A second tick timer
 * exists only when some element has tick enabled. The pointer handlers share drag state, so a
 * press that moves more than a few pixels pans instead of clicking.
 */
using System.Text;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Svg;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SkiaSharp.Views.Blazor;

namespace Belbeno.Oik.Web.ClientX.Pages.Svg;

/// <summary>
/// An SVG scheme document: drawn on a canvas that fits it to the window at first and then pans
/// with the pointer and zooms with the wheel; its telemetry is read through named sets once a
/// second (or at the interval the scheme's scripts set) and the elements' scripts update the
/// drawing; scripts with a tick run on their own timer. Hovering an element shows its tooltip;
/// clicking an element in a link opens that document.
/// </summary>
[Authorize]
public class Svg : OikComponent, IDisposable
{
    /// <summary>
    /// Zoom factor per wheel notch: 1.2 in and 1/1.2 ≈ 0.833 out.
    /// </summary>
    private const float ZoomStep = 1.2f;
    /// <summary>
    /// Suffixes added to the shared base name to tell the status set from the analog set.
    /// </summary>
    private const string NamedSetSuffixStatuses = "_s";
    private const string NamedSetSuffixAnalogs = "_a";

    [Parameter] public Guid DocId { get; set; }

    [Inject] private IOikHttpApi Api { get; set; } = null!;
    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private INavService NavService { get; set; } = null!;

    /// <summary>
    /// Fixed for each component instance and passed to the tooltip dialog as its Id.
    /// </summary>
    private readonly string _randomIdForJsInterop = StringUtil.GenerateRandomString(8);
    private Guid _loadedDocId;
    private Scene? _scene;
    private SKCanvasView? _canvasView;
    private System.Threading.Timer? _updateTimer;
    private System.Threading.Timer? _tickTimer;
    /// <summary>
    /// An empty name means no set of that type was created, and Cleanup deletes only the non-empty
    /// ones.
    /// </summary>
    private string _tmStatusesNamedSet = string.Empty;
    private string _tmAnalogsNamedSet = string.Empty;
    /// <summary>
    /// Set by the scene's change events and cleared by the update tick that acts on it.
    /// </summary>
    private bool _isTelemetryChanged;
    private bool _isFirstRender = true;
    private bool _isBusy;

    private float _x;
    private float _y;
    private float _scale = 1f;
    private int _canvasWidth;
    private int _canvasHeight;
    /// <summary>
    /// Becomes true once a move during the current press passes the drag threshold; the release
    /// then does not count as a click.
    /// </summary>
    private bool _isDragged;
    private float _dragX;
    private float _dragY;

    /// <summary>
    /// The element whose tooltip is shown and the client coordinates where it was picked. A null
    /// element hides the dialog.
    /// </summary>
    private Element? _toolTipElement;
    private float _toolTipX;
    private float _toolTipY;

    protected override async Task OnParametersSetAsync()
    {
        // Setting the parameters again with the same id keeps the loaded scene and its view.
        if (DocId == _loadedDocId) return;
        _loadedDocId = DocId;
        await Load();
    }

    private async Task Load()
    {
        // Stops the previous document's timers and releases its scene, tooltip and named sets
        // before anything new is fetched.
        Cleanup();
        _isBusy = true;
        StateHasChanged();

        Scene scene;
        try
        {
            // The SVG is read as UTF-8 text and parsed into the scene. A failure is shown as a
            // toast and leaves no scene.
            var content = Encoding.UTF8.GetString(await Api.GetSvgContent(DocId));
            scene = new Scene(content, false);
        }
        catch (Exception ex)
        {
            _isBusy = false;
            ShowToastError(ex.Message);
            return;
        }

        scene.TmStatusChanged += OnTelemetryChanged;
        scene.TmAnalogChanged += OnTelemetryChanged;
        // The scene's own title replaces the page title only when there is one.
        if (!string.IsNullOrEmpty(scene.Title)) SetTitle(scene.Title);

        await CreateTelemetrySets(scene);
        await UpdateTelemetry(scene);
        // Applies the first values to the elements before the scene is published.
        scene.UpdateElements();

        _scene = scene;
        // Every load fits the new scene to the window on its first paint.
        _isFirstRender = true;
        _isBusy = false;

        // An interval set by the scheme overrides the 1000 ms default; zero or a negative value
        // falls back to 1000.
        var updateInterval = scene.OverridenUpdateInterval > 0 ? scene.OverridenUpdateInterval : 1000;
        _updateTimer = new System.Threading.Timer(_ => InvokeAsync(OnUpdateTimer), null, updateInterval, updateInterval);
        // The tick timer is created only for scenes with tick-enabled elements, so otherwise
        // OnTickTimer never runs.
        if (scene.HasElementsWithTickEnabled)
        {
            var tickInterval = scene.OverridenTickInterval > 0 ? scene.OverridenTickInterval : 1000;
            _tickTimer = new System.Threading.Timer(_ => InvokeAsync(OnTickTimer), null, tickInterval, tickInterval);
        }

        StateHasChanged();
        InvalidateCanvas();
    }

    private async Task CreateTelemetrySets(Scene scene)
    {
        // A scene without telemetry creates no sets, and both names stay empty.
        if (!scene.HasTelemetry) return;

        var name = $"{Infrastructure.User.Id}{StringUtil.GenerateRandomString(8)}";
        if (scene.IndexedTmStatuses.Count > 0)
        {
            _tmStatusesNamedSet = name + NamedSetSuffixStatuses;
            await Api.CreateTmTagNamedSet(_tmStatusesNamedSet, TmType.Status, scene.IndexedTmStatuses.Values);
        }

        if (scene.IndexedTmAnalogs.Count > 0)
        {
            _tmAnalogsNamedSet = name + NamedSetSuffixAnalogs;
            await Api.CreateTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog, scene.IndexedTmAnalogs.Values);
        }
    }

    /// <summary>
    /// Only values changed since the previous read come back; the first read loads them all.
    /// </summary>
    private async Task UpdateTelemetry(Scene scene)
    {
        if (!scene.HasTelemetry) return;

        try
        {
            // Only statuses and analogs are read here. The accum set name is passed as empty, and
            // that result is discarded.
            var (tmStatuses, tmAnalogs, _) =
                await Api.GetTmTagsNamedSetsUpdatedValues(_tmStatusesNamedSet, _tmAnalogsNamedSet, string.Empty);
            if (tmStatuses.Count > 0) scene.UpdateChangedTmStatuses(tmStatuses);
            if (tmAnalogs.Count > 0) scene.UpdateChangedTmAnalogs(tmAnalogs);
        }
        catch (Exception)
        {
            // A failed read is only logged; the scene keeps its previous values until the next
            // tick.
            Serilog.Log.Error(L.Query_Error);
        }
    }

    private async Task OnUpdateTimer()
    {
        if (_scene == null) return;

        await UpdateTelemetry(_scene);
        // With no change event since the last tick, nothing is updated or repainted.
        if (!_isTelemetryChanged) return;

        _isTelemetryChanged = false;
        _scene.UpdateElements();
        InvalidateCanvas();
        // An open tooltip is re-rendered so its dialog is rendered again with the updated element.
        if (_toolTipElement != null) StateHasChanged();
    }

    private void OnTickTimer()
    {
        if (_scene == null) return;

        // Runs the element tick scripts and repaints on every tick, whether or not the telemetry
        // changed.
        _scene.InvokeScriptTick();
        InvalidateCanvas();
    }

    private void OnTelemetryChanged() => _isTelemetryChanged = true;

    private void InvalidateCanvas()
    {
        try
        {
            _canvasView?.Invalidate();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        // The size is taken from every paint, so FitToWindow uses the current canvas.
        _canvasWidth = e.Info.Width;
        _canvasHeight = e.Info.Height;
        if (_scene == null)
        {
            e.Surface.Canvas.Clear();
            return;
        }

        if (_isFirstRender)
        {
            // The flag is cleared here even when FitToWindow returns early because the canvas has
            // no size.
            _isFirstRender = false;
            FitToWindow();
        }

        _scene.Paint(e.Surface.Canvas, _x, _y, _scale, _canvasWidth, _canvasHeight);
    }

    private void FitToWindow()
    {
        // Does nothing without a scene or while the canvas has no size.
        if (_scene == null || _canvasWidth <= 0 || _canvasHeight <= 0) return;

        // The fit-to-window scale is normalized against the global SVG min and max scale; the
        // offsets then center the scene at that scale.
        _scale = SvgViewport.GetNormalizedScale(
            SvgViewport.GetFitToScale(FitToDimension.Window, _scene.Width, _scene.Height, _canvasWidth, _canvasHeight),
            Infrastructure.GlobalSettings.SvgMinScale, Infrastructure.GlobalSettings.SvgMaxScale);
        (_x, _y) = SvgViewport.GetCenteredOffsets(_scene.Width, _scene.Height, _canvasWidth, _canvasHeight, _scale);
    }

    private void OnWheel(WheelEventArgs e)
    {
        if (_scene == null) return;

        // Wheel up (negative DeltaY) zooms in and wheel down zooms out. The factor is normalized
        // against the current scale and the min and max scale.
        var delta = SvgViewport.NormalizeZoomDelta(_scale, e.DeltaY < 0 ? ZoomStep : 1 / ZoomStep,
            Infrastructure.GlobalSettings.SvgMinScale, Infrastructure.GlobalSettings.SvgMaxScale);
        // The point under the cursor stays where it is.
        _x += SvgViewport.GetZoomMoveDelta(_x, (float)e.OffsetX, delta);
        _y += SvgViewport.GetZoomMoveDelta(_y, (float)e.OffsetY, delta);
        // The scale is multiplied only after both offsets have moved with the same factor.
        _scale *= delta;
        InvalidateCanvas();
    }

    private void OnPointerDown(PointerEventArgs e)
    {
        // Each press starts out as a possible click, and its point is the first reference for
        // movement.
        _isDragged = false;
        _dragX = (float)e.OffsetX;
        _dragY = (float)e.OffsetY;
        _isPointerDown = true;
    }

    private bool _isPointerDown;

    private void OnPointerMove(PointerEventArgs e)
    {
        var x = (float)e.OffsetX;
        var y = (float)e.OffsetY;
        if (_isPointerDown)
        {
            // Drag threshold: the move since the last event must be more than 2 pixels summed over
            // x and y. For example, (1, 1) stays a click but (2, 1) is a drag. Once set, the flag
            // stays set until the next press.
            _isDragged |= Math.Abs(x - _dragX) + Math.Abs(y - _dragY) > 2;
            // Pans by the movement since the last event.
            _x += x - _dragX;
            _y += y - _dragY;
            _dragX = x;
            _dragY = y;
            InvalidateCanvas();
            return;
        }

        // Without a press, the element under the pointer decides the tooltip.
        var element = FindElement(x, y);
        if (element != _toolTipElement)
        {
            // Only elements with a main tag, a custom tooltip or a click document get a tooltip;
            // any other element clears it.
            _toolTipElement = element is { } el && (el.MainTmTag != null || el.HasCustomToolTip || el.HasDocumentForClick)
                ? el
                : null;
            // The tooltip is placed by client coordinates, unlike the canvas offsets used for
            // hit-testing.
            _toolTipX = (float)e.ClientX;
            _toolTipY = (float)e.ClientY;
            // Re-renders only when the hovered element differs from the one shown.
            StateHasChanged();
        }
    }

    private async Task OnPointerUp(PointerEventArgs e)
    {
        _isPointerDown = false;
        // A release after a drag only ends the pan.
        if (_isDragged) return;

        // Hit-tests at the release point, not at the press point.
        var element = FindElement((float)e.OffsetX, (float)e.OffsetY);
        if (element?.HasDocumentForClick == true)
        {
            var link = element.DocumentForClick!;
            // A GUID link opens that document in this tab, an http or https link opens in a new
            // tab, and any other text does nothing.
            if (Guid.TryParse(link, out var docId)) await NavService.OpenDocumentInThisTab(docId);
            else if (link.StartsWith("http://") || link.StartsWith("https://")) NavService.OpenRemoteUrlInNewTab(link);
        }
    }

    private void OnPointerLeave(PointerEventArgs e)
    {
        // Leaving ends the press and hides the tooltip, re-rendering only when a tooltip was
        // shown.
        _isPointerDown = false;
        if (_toolTipElement == null) return;
        _toolTipElement = null;
        StateHasChanged();
    }

    /// <summary>
    /// Turns canvas offsets into scene coordinates by undoing the pan and the scale, then hit-tests
    /// the scene.
    /// </summary>
    private Element? FindElement(float x, float y) =>
        _scene?.FindElementUnderCursor(SvgViewport.GetCorrectedCoord(x, _x, _scale), SvgViewport.GetCorrectedCoord(y, _y, _scale));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per element; the busy div and the tooltip keep their numbers
        // whether or not they are rendered.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full h-full overflow-hidden relative");

        if (_isBusy)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "absolute p-4");
            builder.AddContent(4, L.Scheme__Busy_SchemeLoading);
            builder.CloseElement();
        }

        builder.OpenComponent<SKCanvasView>(5);
        builder.AddComponentParameter(6, "class", "w-full h-full touch-none");
        // IgnorePixelScaling makes the canvas use CSS pixel units, which match the pointer offsets
        // used for hit-testing.
        builder.AddComponentParameter(7, "IgnorePixelScaling", true);
        builder.AddComponentParameter(8, "OnPaintSurface", (Action<SKPaintSurfaceEventArgs>)OnPaintSurface);
        builder.AddComponentParameter(9, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnWheel));
        builder.AddComponentParameter(10, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerDown));
        builder.AddComponentParameter(11, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerMove));
        builder.AddComponentParameter(12, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
        // Unlike a release, leaving the canvas never opens a link.
        builder.AddComponentParameter(13, "onpointerleave", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerLeave));
        builder.AddComponentReferenceCapture(14, value => _canvasView = (SKCanvasView)value);
        builder.CloseComponent();

        // The tooltip dialog is rendered after the canvas in the same container, with this
        // instance's fixed id.
        if (_toolTipElement != null)
        {
            builder.OpenComponent<SvgTooltipDialog>(15);
            builder.AddComponentParameter(16, "Element", _toolTipElement);
            builder.AddComponentParameter(17, "X", _toolTipX);
            builder.AddComponentParameter(18, "Y", _toolTipY);
            builder.AddComponentParameter(19, "Id", _randomIdForJsInterop);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void Cleanup()
    {
        // Both timers are stopped first. A tick that is already queued finds _scene null and
        // returns.
        _updateTimer?.Dispose();
        _updateTimer = null;
        _tickTimer?.Dispose();
        _tickTimer = null;
        // A tooltip for an element of the old scene must not outlive that scene.
        _toolTipElement = null;

        if (_scene != null)
        {
            _scene.TmStatusChanged -= OnTelemetryChanged;
            _scene.TmAnalogChanged -= OnTelemetryChanged;
            _scene.Dispose();
            _scene = null;
        }

        // The server's named sets of the previous document are dropped without waiting.
        if (!string.IsNullOrEmpty(_tmStatusesNamedSet)) _ = Api.DeleteTmTagNamedSet(_tmStatusesNamedSet, TmType.Status);
        if (!string.IsNullOrEmpty(_tmAnalogsNamedSet)) _ = Api.DeleteTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog);
        // The names are cleared so a later Cleanup does not delete the same sets again.
        _tmStatusesNamedSet = string.Empty;
        _tmAnalogsNamedSet = string.Empty;
    }

    /// <summary>
    /// Leaving the component runs the same Cleanup, so the timers stop and the sets are dropped.
    /// </summary>
    public void Dispose() => Cleanup();
}
