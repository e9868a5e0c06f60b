// Stand-in for Telerik UI for Blazor: the shared base of the stand-in components (extra attributes such as class,
// id, title or style are passed on to the root element) and the localized texts they show.
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Services;

namespace Telerik.Blazor.Components;

public abstract class TelerikComponentBase : ComponentBase
{
    [Inject] private IServiceProvider Services { get; set; }

    [Parameter] public string Class { get; set; }
    [Parameter] public string Id { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

    protected string Css(string own) => string.Join(" ", new[] { own, Class, AdditionalAttributes?.GetValueOrDefault("class") as string }.Where(s => !string.IsNullOrEmpty(s)));

    protected string Style(string own = null)
    {
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(Width)) parts.Add("width:" + Width);
        if (!string.IsNullOrEmpty(Height)) parts.Add("height:" + Height);
        if (!string.IsNullOrEmpty(own)) parts.Add(own);
        if (AdditionalAttributes?.GetValueOrDefault("style") is string s && s.Length > 0) parts.Add(s);
        return parts.Count == 0 ? null : string.Join(";", parts);
    }

    protected IEnumerable<KeyValuePair<string, object>> OtherAttributes =>
        AdditionalAttributes?.Where(a => a.Key != "class" && a.Key != "style") ?? Enumerable.Empty<KeyValuePair<string, object>>();

    /// <summary>The app's text for a message key, else the given English text.</summary>
    protected string Msg(string key, string fallback)
    {
        var localizer = Services?.GetService(typeof(ITelerikStringLocalizer)) as ITelerikStringLocalizer;
        var s = localizer?[key];
        return string.IsNullOrEmpty(s) ? fallback : s;
    }
}

/// <summary>Renders its content after the components before it have taken their parameters (used to draw a
/// table after its column components registered).</summary>
public class DeferredContent : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}
