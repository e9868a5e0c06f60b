// Stand-in for Telerik UI for Blazor: TelerikMap and its layers. Draws the tile layer (UrlTemplate with
// #= subdomain #, #= zoom #, #= x #, #= y #) around Center at Zoom in Web Mercator, and over it the marker
// layer (a pin and title per item) and the bubble layer (a circle per item, area by value, with the fill and
// stroke colours of its settings); zooms in and out within MinZoom..MaxZoom.
using System.Collections;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

/// <summary>
/// Unlike the Telerik map, whose JavaScript widget can be dragged to pan, zoomed with the mouse
/// wheel and raises zoom and pan events, this stub draws one static SVG over a fixed 1024 by 768
/// view box, raises no events and zooms only through its two buttons.
/// </summary>
public class TelerikMap : TelerikComponentBase
{
    private const int Tile = 256, ViewW = 1024, ViewH = 768;
    private readonly List<MapLayer> _layers = new();
    private double _zoom;

    [Parameter] public double[] Center { get; set; }
    [Parameter] public double? Zoom { get; set; }
    [Parameter] public double? MinZoom { get; set; }
    [Parameter] public double? MaxZoom { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal void AddLayer(MapLayer l) { if (!_layers.Contains(l)) _layers.Add(l); }
    internal void RemoveLayer(MapLayer l) => _layers.Remove(l);

    protected override void OnParametersSet() => _zoom = Math.Round(Zoom ?? 3);

    // layers (and their styles) that registered after the map was drawn in the same pass
    private int _drawnLayers = -1;
    protected override void OnAfterRender(bool firstRender) { if (_drawnLayers != _layers.Count) StateHasChanged(); }

    private static (double X, double Y) Project(double lat, double lng, double zoom)
    {
        var scale = Tile * Math.Pow(2, zoom);
        var s = Math.Sin(Math.Clamp(lat, -85.0511, 85.0511) * Math.PI / 180);
        return ((lng + 180) / 360 * scale, (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * scale);
    }

    private static double[] Location(object item, string field) => MemberAccess.Get(item, field) switch
    {
        double[] a when a.Length >= 2 => a,
        IEnumerable e => e.Cast<object>().Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray() is { Length: >= 2 } d ? d : null,
        _ => null
    };

    private void SetZoom(double z) => _zoom = Math.Clamp(z, MinZoom ?? 1, MaxZoom ?? 19);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<TelerikMap>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
        b.OpenComponent<DeferredContent>(4);
        b.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderMap);
        b.CloseComponent();
    }

    private void RenderMap(RenderTreeBuilder b)
    {
        _drawnLayers = _layers.Count;
        var center = Center is { Length: >= 2 } ? Center : new double[] { 0, 0 };
        var (cx, cy) = Project(center[0], center[1], _zoom);
        double ox = cx - ViewW / 2.0, oy = cy - ViewH / 2.0;
        string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-map"));
        b.AddAttribute(3, "style", Style("position:relative;overflow:hidden"));
        b.OpenElement(4, "svg");
        b.AddAttribute(5, "viewBox", $"0 0 {ViewW} {ViewH}");
        b.AddAttribute(6, "preserveAspectRatio", "xMidYMid slice");
        b.AddAttribute(7, "style", "width:100%;height:100%;display:block");
        foreach (var layer in _layers.Where(l => l.Type == MapLayersType.Tile && l.UrlTemplate != null))
        {
            var n = (int)Math.Pow(2, _zoom);
            int x0 = (int)Math.Floor(ox / Tile), x1 = (int)Math.Floor((ox + ViewW) / Tile);
            int y0 = Math.Max(0, (int)Math.Floor(oy / Tile)), y1 = Math.Min(n - 1, (int)Math.Floor((oy + ViewH) / Tile));
            for (var tx = x0; tx <= x1; tx++)
            for (var ty = y0; ty <= y1; ty++)
            {
                var wx = ((tx % n) + n) % n;
                var sub = layer.Subdomains is { Length: > 0 } s ? s[Math.Abs(tx + ty) % s.Length] : "";
                var url = layer.UrlTemplate.Replace("#= subdomain #", sub).Replace("#= zoom #", _zoom.ToString(CultureInfo.InvariantCulture))
                    .Replace("#= x #", wx.ToString(CultureInfo.InvariantCulture)).Replace("#= y #", ty.ToString(CultureInfo.InvariantCulture));
                b.OpenElement(8, "image");
                b.AddAttribute(9, "href", url);
                b.AddAttribute(10, "x", F(tx * Tile - ox));
                b.AddAttribute(11, "y", F(ty * Tile - oy));
                b.AddAttribute(12, "width", Tile);
                b.AddAttribute(13, "height", Tile);
                b.CloseElement();
            }
        }
        foreach (var layer in _layers.Where(l => l.Type == MapLayersType.Bubble))
        {
            var items = (layer.Data ?? Array.Empty<object>()).Cast<object>().ToList();
            var max = items.Select(i => Convert.ToDouble(MemberAccess.Get(i, layer.ValueField) ?? 0, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max();
            foreach (var item in items)
            {
                var loc = Location(item, layer.LocationField);
                if (loc == null) continue;
                var (px, py) = Project(loc[0], loc[1], _zoom);
                var v = Convert.ToDouble(MemberAccess.Get(item, layer.ValueField) ?? 0, CultureInfo.InvariantCulture);
                var r = max > 0 ? 5 + 45 * Math.Sqrt(Math.Max(0, v) / max) : 5;
                b.OpenElement(20, "circle");
                b.AddAttribute(21, "cx", F(px - ox));
                b.AddAttribute(22, "cy", F(py - oy));
                b.AddAttribute(23, "r", F(r));
                b.AddAttribute(24, "fill", layer.FillColor ?? "#3388ff");
                b.AddAttribute(25, "fill-opacity", "0.6");
                b.AddAttribute(26, "stroke", layer.StrokeColor ?? "#1f5fbf");
                b.OpenElement(27, "title");
                b.AddContent(28, FilterUtil.Format(v));
                b.CloseElement();
                b.CloseElement();
            }
        }
        foreach (var layer in _layers.Where(l => l.Type == MapLayersType.Marker))
        {
            foreach (var item in (layer.Data ?? Array.Empty<object>()).Cast<object>())
            {
                var loc = Location(item, layer.LocationField);
                if (loc == null) continue;
                var (px, py) = Project(loc[0], loc[1], _zoom);
                px -= ox; py -= oy;
                b.OpenElement(30, "g");
                b.AddAttribute(31, "class", "k-marker");
                b.OpenElement(32, "path");
                b.AddAttribute(33, "d", FormattableString.Invariant($"M{px:0.#},{py:0.#} l-8,-20 a9,9 0 1,1 16,0 z"));
                b.AddAttribute(34, "fill", "#e74c3c");
                b.CloseElement();
                var title = FilterUtil.Format(MemberAccess.Get(item, layer.TitleField));
                b.OpenElement(35, "title");
                b.AddContent(36, title);
                b.CloseElement();
                b.OpenElement(37, "text");
                b.AddAttribute(38, "x", F(px + 10));
                b.AddAttribute(39, "y", F(py - 10));
                b.AddAttribute(40, "font-size", "12");
                b.AddContent(41, title);
                b.CloseElement();
                b.CloseElement();
            }
        }
        b.CloseElement();
        b.OpenElement(50, "div");
        b.AddAttribute(51, "class", "k-map-controls");
        b.AddAttribute(52, "style", "position:absolute;top:.5rem;left:.5rem;display:flex;flex-direction:column");
        b.OpenElement(53, "button");
        b.AddAttribute(54, "type", "button");
        b.AddAttribute(55, "class", "k-button");
        // These buttons change the zoom silently, with nothing reported to the parent, where the
        // real map reports the end of each zoom.
        b.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetZoom(_zoom + 1)));
        b.AddContent(57, "+");
        b.CloseElement();
        b.OpenElement(58, "button");
        b.AddAttribute(59, "type", "button");
        b.AddAttribute(60, "class", "k-button");
        b.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetZoom(_zoom - 1)));
        b.AddContent(62, "\u2212");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }
}

public class MapLayers : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class MapLayer : ComponentBase, IDisposable
{
    [CascadingParameter] private TelerikMap Map { get; set; }
    [Parameter] public MapLayersType? Type { get; set; }
    [Parameter] public IEnumerable Data { get; set; }
    [Parameter] public string LocationField { get; set; } = "Location";
    [Parameter] public string TitleField { get; set; } = "Title";
    [Parameter] public string ValueField { get; set; } = "Value";
    [Parameter] public string UrlTemplate { get; set; }
    [Parameter] public string[] Subdomains { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal string FillColor { get; set; }
    internal string StrokeColor { get; set; }

    protected override void OnInitialized() => Map?.AddLayer(this);
    public void Dispose() => Map?.RemoveLayer(this);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<MapLayer>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
    }
}

public class MapLayerBubbleSettings : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class MapLayerBubbleSettingsStyle : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class MapLayerBubbleSettingsStyleFill : ComponentBase
{
    [CascadingParameter] private MapLayer Layer { get; set; }
    [Parameter] public string Color { get; set; }
    protected override void OnParametersSet() { if (Layer != null) Layer.FillColor = Color; }
}

public class MapLayerBubbleSettingsStyleStroke : ComponentBase
{
    [CascadingParameter] private MapLayer Layer { get; set; }
    [Parameter] public string Color { get; set; }
    protected override void OnParametersSet() { if (Layer != null) Layer.StrokeColor = Color; }
}
