// Stand-in for SkiaSharp.Views.Blazor: SKCanvasView sizes itself to its element (or its width/height
// attributes), paints through SkiaSharp on a raster surface via OnPaintSurface, and shows the result as a PNG
// in an <img> that carries every other attribute (class, id, style, pointer and wheel handlers).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SkiaSharp.Views.Blazor;

public class SKPaintSurfaceEventArgs : EventArgs
{
    public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
    {
        Surface = surface;
        Info = info;
    }

    public SKSurface Surface { get; }
    public SKImageInfo Info { get; }
}

public class SKCanvasView : ComponentBase, IAsyncDisposable
{
    private ElementReference _element;
    private IJSObjectReference _module;
    private DotNetObjectReference<SKCanvasView> _self;
    private double _cssWidth, _cssHeight, _dpr = 1;
    private string _src;

    [Inject] private IJSRuntime JS { get; set; }

    /// <summary>
    /// This stub has no EnableRenderLoop parameter; the real view can repaint on every animation
    /// frame, while this one repaints only on parameter change, resize or Invalidate.
    /// </summary>
    [Parameter] public Action<SKPaintSurfaceEventArgs> OnPaintSurface { get; set; }
    [Parameter] public bool IgnorePixelScaling { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object> AdditionalAttributes { get; set; }

    public void Invalidate()
    {
        Paint();
        InvokeAsync(StateHasChanged);
    }

    private double AttrSize(string name, double css) =>
        AdditionalAttributes != null && AdditionalAttributes.TryGetValue(name, out var v) && v != null &&
        double.TryParse(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : css;

    private void Paint()
    {
        var scale = IgnorePixelScaling ? 1 : _dpr;
        var w = (int)Math.Round(AttrSize("width", _cssWidth) * scale);
        var h = (int)Math.Round(AttrSize("height", _cssHeight) * scale);
        if (w <= 0 || h <= 0 || OnPaintSurface == null) return;
        var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        if (surface == null) return;
        surface.Canvas.Clear(SKColors.Transparent);
        OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        surface.Canvas.Flush();
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        _src = "data:image/png;base64," + Convert.ToBase64String(data.AsSpan());
    }

    protected override void OnParametersSet() => Paint();

    /// <summary>
    /// The real SKCanvasView renders a canvas element and copies pixels to it through its script;
    /// this stub renders an img whose src is a PNG data URL, so every repaint encodes the whole
    /// image again.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "draggable", "false");
        builder.AddAttribute(3, "alt", "");
        builder.AddAttribute(4, "src", _src);
        builder.AddElementReferenceCapture(5, e => _element = e);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _self = DotNetObjectReference.Create(this);
        _module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/SkiaSharp.Views.Blazor/skcanvasview.js");
        await _module.InvokeVoidAsync("observe", _element, _self);
    }

    [JSInvokable]
    public void OnSizeChanged(double width, double height, double devicePixelRatio)
    {
        _cssWidth = width;
        _cssHeight = height;
        _dpr = devicePixelRatio;
        Invalidate();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module != null)
            {
                await _module.InvokeVoidAsync("unobserve", _element);
                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException) { }
        _self?.Dispose();
    }
}
