/*
 * Loads a CIM scheme by document id, builds a scene from its content, the styles and the custom
 * elements, and paints it on a Skia canvas with pointer pan and wheel zoom. Load first runs
 * Cleanup, then fetches everything, hooks the scene's change events, creates server named sets for
 * its status, analog and accum tags, and reads them once. Only then does it publish the scene and
 * start a one-second timer. Each tick reads the changed values and, if a change event fired,
 * updates the elements and scripts and repaints. Cleanup stores the current view in the shared
 * context, disposes the scene and drops the named sets; it runs before each load and on dispose.
 */
using System.Text;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.CimScheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SkiaSharp.Views.Blazor;

namespace Belbeno.Oik.Web.ClientX.Pages.CimScheme;

/// <summary>
/// A CIM scheme document (the route the main menu and the last-CIM-scheme widget link): the scene
/// made from the scheme XML, the server's styles and custom element library, drawn on a canvas that
/// fits it to the window at first, then pans with the pointer and zooms with the wheel. Its bound
/// tags are read through named sets every second; the elements and their scripts are updated from
/// them. The view is kept in the CIM scheme context when the page is left.
/// </summary>
[Authorize]
[Route("/cim/{docId:guid}")]
public class CimSchemePage : OikPage, IDisposable
{
    /// <summary>
    /// Zoom factor per wheel notch: 1.2 in and 1/1.2 ≈ 0.833 out, so one notch in and one out give
    /// back the same scale.
    /// </summary>
    private const float ZoomStep = 1.2f;
    /// <summary>
    /// Due time and period of the telemetry timer, in milliseconds.
    /// </summary>
    private const int UpdateInterval = 1000;

    [Parameter] public Guid DocId { get; set; }

    [Inject] private IOikHttpApi Api { get; set; } = null!;
    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;

    /// <summary>
    /// Id of the last requested document. It is set before loading, so a failed load is not
    /// repeated for the same id.
    /// </summary>
    private Guid _loadedDocId;
    private string _docName = string.Empty;
    private Scene? _scene;
    private SKCanvasView? _canvasView;
    private System.Threading.Timer? _updateTimer;
    /// <summary>
    /// Server names of the named sets. An empty name means no set was created for that type, and
    /// Cleanup deletes only the non-empty ones.
    /// </summary>
    private string _tmStatusesNamedSet = string.Empty;
    private string _tmAnalogsNamedSet = string.Empty;
    private string _tmAccumsNamedSet = string.Empty;
    /// <summary>
    /// Set by the scene's change events and cleared by the timer tick that acts on it.
    /// </summary>
    private bool _isTelemetryChanged;
    /// <summary>
    /// While true, the next paint with a non-zero canvas fits the scheme to the window.
    /// </summary>
    private bool _isFirstRender = true;
    private bool _isBusy;

    /// <summary>
    /// Pan offset and scale of the scene on the canvas; they are passed to Paint and saved in the
    /// context by Cleanup.
    /// </summary>
    private float _x;
    private float _y;
    private float _scale = 1f;
    /// <summary>
    /// Canvas size in pixels from the latest paint, used by FitToWindow.
    /// </summary>
    private int _canvasWidth;
    private int _canvasHeight;
    /// <summary>
    /// Drag state: whether a pointer is pressed and where it was at the last event, in canvas
    /// offsets.
    /// </summary>
    private bool _isPointerDown;
    private float _dragX;
    private float _dragY;

    protected override async Task OnParametersSetAsync()
    {
        // Setting the parameters again with the same id keeps the loaded scene and its view.
        if (DocId == _loadedDocId) return;
        _loadedDocId = DocId;
        SetTitleAndIcon(L.DocType_CimScheme, PageIcon.CimScheme);
        await Load();
    }

    private async Task Load()
    {
        // Saves the previous document's view, stops its timer and releases its scene and named
        // sets before anything new is fetched.
        Cleanup();
        _isBusy = true;
        // Renders the busy text right away, before the awaits below.
        StateHasChanged();

        Scene scene;
        try
        {
            (_docName, _, _) = await Api.GetDocumentInfo(DocId);
            SetTitle(_docName);
            var content = Encoding.UTF8.GetString(await Api.GetCimSchemeContent(DocId));
            var styles = await Api.GetCimSchemeStyles();
            var customElements = await Api.GetCimSchemeCustomElements();
            scene = new Scene(DocId, content, styles, customElements, Infrastructure.SchemeSettings);
        }
        catch (Exception ex)
        {
            // When the fetch or the scene build fails, the error is shown and the page stays
            // without a scene. Cleanup already left _scene null, so painting only clears the
            // canvas.
            _isBusy = false;
            ShowToastError(ex.Message);
            return;
        }

        // The scene's events only set a flag; the timer tick decides when to redraw.
        scene.TmStatusChanged += OnTelemetryChanged;
        scene.TmAnalogChanged += OnTelemetryChanged;
        scene.TmAccumChanged += OnTelemetryChanged;
        scene.InitElementsScriptEngine();

        // The sets must exist before the first read, which asks for their values by name.
        await CreateTelemetrySets(scene);
        await UpdateTelemetry(scene);
        UpdateElements(scene);

        // The view left last time on this document comes back.
        if (Infrastructure.CimSchemeContext is { } context && context.DocId == DocId && context.Scale > 0)
        {
            (_x, _y, _scale) = (context.X, context.Y, context.Scale);
            // The Scale > 0 check keeps a context without a saved view from being used. A restored
            // view skips the fit on the first paint.
            _isFirstRender = false;
        }
        else
        {
            _isFirstRender = true;
        }

        // Paint, input and the timer see the scene only after its sets are created and its first
        // values are applied.
        _scene = scene;
        _isBusy = false;
        // The callback goes through InvokeAsync so each tick runs on the component's dispatcher
        // rather than on the timer's thread-pool thread.
        _updateTimer = new System.Threading.Timer(_ => InvokeAsync(OnUpdateTimer), null, UpdateInterval, UpdateInterval);

        StateHasChanged();
        // Requests a paint, which fits or restores the view for the new scene.
        InvalidateCanvas();
    }

    private async Task CreateTelemetrySets(Scene scene)
    {
        // One random base name per load: the user id plus 8 random characters. A suffix tells the
        // types apart, for example base + "_s" for statuses.
        var name = $"{Infrastructure.User.Id}{StringUtil.GenerateRandomString(8)}";
        // A type with no indexed tags gets no set and keeps an empty name.
        if (scene.IndexedTmStatuses.Count > 0)
        {
            _tmStatusesNamedSet = name + "_s";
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
    /// Only values changed since the previous read come back; the first read loads them all.
    /// </summary>
    private async Task UpdateTelemetry(Scene scene)
    {
        if (!scene.HasTelemetry) return;

        // A failed read is only logged. The scene keeps its previous values, and the next tick
        // tries again.
        try
        {
            // The name of any type without a set is passed as an empty string.
            var (tmStatuses, tmAnalogs, tmAccums) =
                await Api.GetTmTagsNamedSetsUpdatedValues(_tmStatusesNamedSet, _tmAnalogsNamedSet, _tmAccumsNamedSet);
            if (tmStatuses.Count > 0) scene.UpdateChangedTmStatuses(tmStatuses);
            if (tmAnalogs.Count > 0) scene.UpdateChangedTmAnalogs(tmAnalogs);
            if (tmAccums.Count > 0) scene.UpdateChangedTmAccums(tmAccums);
        }
        catch (Exception)
        {
            Serilog.Log.Error(L.Query_Error);
        }
    }

    private static void UpdateElements(Scene scene)
    {
        // Applies the analog and accum values to the elements first, then runs the element scripts
        // on the updated state.
        scene.UpdateElementsWithTmAnalogsAndAccums();
        scene.InvokeScriptsUpdate();
    }

    private async Task OnUpdateTimer()
    {
        // A tick that arrives after Cleanup does nothing.
        if (_scene == null) return;

        await UpdateTelemetry(_scene);
        // With no change event since the last tick, nothing is updated or repainted.
        if (!_isTelemetryChanged) return;

        // The flag is reset before updating, so a change event from a later read is handled by the
        // next tick.
        _isTelemetryChanged = false;
        UpdateElements(_scene);
        InvalidateCanvas();
    }

    private void OnTelemetryChanged() => _isTelemetryChanged = true;

    private void InvalidateCanvas()
    {
        try
        {
            // The canvas component may already be disposed when a late tick or event gets here;
            // that case is ignored.
            _canvasView?.Invalidate();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        // The size is taken from every paint, so FitToWindow and the zoom work with the current
        // canvas.
        _canvasWidth = e.Info.Width;
        _canvasHeight = e.Info.Height;
        if (_scene == null)
        {
            e.Surface.Canvas.Clear();
            return;
        }

        // The fit waits for a paint with a real size. A zero-size paint leaves the flag set for
        // the next paint.
        if (_isFirstRender && _canvasWidth > 0 && _canvasHeight > 0)
        {
            _isFirstRender = false;
            FitToWindow();
        }

        // The scene is told the current scale before every paint.
        _scene.NotifyOfSchemeScaleChanged(_scale);
        _scene.Paint(e.Surface.Canvas, _x, _y, _scale, _canvasWidth, _canvasHeight);
    }

    private void FitToWindow()
    {
        // The declared scheme size is used when it is positive; otherwise the right and bottom of
        // the scene's bounds are used.
        var width = _scene!.SizeX > 0 ? _scene.SizeX : _scene.Bound.Right;
        var height = _scene.SizeY > 0 ? _scene.SizeY : _scene.Bound.Bottom;
        // The fit-to-window scale is normalized against the scheme's min and max scale; the
        // offsets then center the scheme at that scale.
        _scale = Models.Svg.SvgViewport.GetNormalizedScale(
            Models.Svg.SvgViewport.GetFitToScale(Models.Svg.FitToDimension.Window, width, height, _canvasWidth, _canvasHeight),
            Infrastructure.SchemeSettings.SchemeMinScale, Infrastructure.SchemeSettings.SchemeMaxScale);
        (_x, _y) = Models.Svg.SvgViewport.GetCenteredOffsets(width, height, _canvasWidth, _canvasHeight, _scale);
    }

    private void OnWheel(WheelEventArgs e)
    {
        if (_scene == null) return;

        // Wheel up (negative DeltaY) zooms in by ZoomStep and wheel down zooms out. The factor is
        // normalized against the current scale and the min and max scale.
        var delta = Models.Svg.SvgViewport.NormalizeZoomDelta(_scale, e.DeltaY < 0 ? ZoomStep : 1 / ZoomStep,
            Infrastructure.SchemeSettings.SchemeMinScale, Infrastructure.SchemeSettings.SchemeMaxScale);
        // The point under the cursor stays where it is.
        _x += Models.Svg.SvgViewport.GetZoomMoveDelta(_x, (float)e.OffsetX, delta);
        _y += Models.Svg.SvgViewport.GetZoomMoveDelta(_y, (float)e.OffsetY, delta);
        // The scale is multiplied only after both offsets have moved with the same factor.
        _scale *= delta;
        InvalidateCanvas();
    }

    private void OnPointerDown(PointerEventArgs e)
    {
        _isPointerDown = true;
        // Start point of a drag, in canvas offsets.
        _dragX = (float)e.OffsetX;
        _dragY = (float)e.OffsetY;
    }

    private void OnPointerMove(PointerEventArgs e)
    {
        if (!_isPointerDown) return;

        // Pans by the movement since the last event. For example, pressing at (100, 50) and moving
        // to (110, 45) moves the scene 10 right and 5 up.
        _x += (float)e.OffsetX - _dragX;
        _y += (float)e.OffsetY - _dragY;
        _dragX = (float)e.OffsetX;
        _dragY = (float)e.OffsetY;
        InvalidateCanvas();
    }

    private void OnPointerUp(PointerEventArgs e) => _isPointerDown = false;

    /// <summary>
    /// Sequence numbers are fixed per element, and the busy div keeps 2-4 whether or not it is
    /// rendered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-full h-full overflow-hidden relative");

        if (_isBusy)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "absolute p-4");
            builder.AddContent(4, L.Scheme__Busy_SchemeLoading);
            builder.CloseElement();
        }

        // The canvas is rendered while busy too, so its reference and size already exist when the
        // scene arrives.
        builder.OpenComponent<SKCanvasView>(5);
        builder.AddComponentParameter(6, "class", "w-full h-full touch-none");
        // IgnorePixelScaling makes the canvas use CSS pixel units, which match the pointer offsets
        // used for pan and zoom.
        builder.AddComponentParameter(7, "IgnorePixelScaling", true);
        builder.AddComponentParameter(8, "OnPaintSurface", (Action<SKPaintSurfaceEventArgs>)OnPaintSurface);
        builder.AddComponentParameter(9, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnWheel));
        builder.AddComponentParameter(10, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerDown));
        builder.AddComponentParameter(11, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerMove));
        builder.AddComponentParameter(12, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
        // Leaving the canvas ends the drag like a release, so moving back in without a press does
        // not pan.
        builder.AddComponentParameter(13, "onpointerleave", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));
        // Captures the canvas so InvalidateCanvas can request repaints outside rendering.
        builder.AddComponentReferenceCapture(14, value => _canvasView = (SKCanvasView)value);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void Cleanup()
    {
        // The timer is stopped first. A tick that is already queued finds _scene null and returns.
        _updateTimer?.Dispose();
        _updateTimer = null;

        if (_scene != null)
        {
            // The view is saved on every cleanup; Load restores it only for the same DocId.
            Infrastructure.CimSchemeContext = new CimSchemeContext
            {
                DocId = _scene.Id,
                Name = _docName,
                X = _x,
                Y = _y,
                Scale = _scale
            };
            _scene.TmStatusChanged -= OnTelemetryChanged;
            _scene.TmAnalogChanged -= OnTelemetryChanged;
            _scene.TmAccumChanged -= OnTelemetryChanged;
            _scene.Dispose();
            _scene = null;
        }

        // The server's named sets of the previous document are dropped without waiting.
        if (!string.IsNullOrEmpty(_tmStatusesNamedSet)) _ = Api.DeleteTmTagNamedSet(_tmStatusesNamedSet, TmType.Status);
        if (!string.IsNullOrEmpty(_tmAnalogsNamedSet)) _ = Api.DeleteTmTagNamedSet(_tmAnalogsNamedSet, TmType.Analog);
        if (!string.IsNullOrEmpty(_tmAccumsNamedSet)) _ = Api.DeleteTmTagNamedSet(_tmAccumsNamedSet, TmType.Accum);
        // The names are cleared so a later Cleanup, such as Dispose after a reload, does not
        // delete the same sets again.
        _tmStatusesNamedSet = _tmAnalogsNamedSet = _tmAccumsNamedSet = string.Empty;
    }

    /// <summary>
    /// Leaving the page runs the same Cleanup, so the view is saved and the sets are dropped.
    /// </summary>
    public void Dispose() => Cleanup();
}
