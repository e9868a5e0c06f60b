// Stand-in for Telerik.ReportViewer.Blazor: ReportViewer asks the report REST service at ServiceUrl for the
// report (register a client, create a report instance with the parameters, render an HTML5Interactive document,
// read its info and its page: the service renders a report as one HTML page) and shows that page at the given scale.
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Telerik.ReportViewer.Blazor;

public class ReportViewer : ComponentBase
{
    private string _loadedKey;
    private string _pageContent;
    private string _error;
    private bool _loading;

    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    [Parameter] public string ViewerId { get; set; }
    [Parameter] public string ServiceUrl { get; set; }
    [Parameter] public ReportSourceOptions ReportSource { get; set; }
    /// <summary>
    /// Parameters, ViewMode and PageMode are accepted but never read here, whereas the Telerik
    /// viewer applies the editor types, print preview and continuous scrolling.
    /// </summary>
    [Parameter] public ParametersOptions Parameters { get; set; }
    [Parameter] public ScaleMode ScaleMode { get; set; }
    [Parameter] public ViewMode ViewMode { get; set; }
    [Parameter] public PageMode PageMode { get; set; }
    [Parameter] public double Scale { get; set; } = 1;
    [Parameter] public ClientEventsOptions ClientEvents { get; set; }
    [Parameter] public string AuthenticationToken { get; set; }

    private HttpClient Client()
    {
        var client = new HttpClient { BaseAddress = new Uri(Navigation.BaseUri) };
        // The service's requests carry the token as a bearer token, as the real viewer's do.
        if (!string.IsNullOrEmpty(AuthenticationToken))
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AuthenticationToken);
        return client;
    }

    private static async Task<string> Read(HttpResponseMessage r, string property)
    {
        r.EnsureSuccessStatusCode();
        using var doc = JsonDocument.Parse(await r.Content.ReadAsStringAsync());
        return doc.RootElement.TryGetProperty(property, out var p) ? p.ToString() : null;
    }

    protected override async Task OnParametersSetAsync()
    {
        var key = ReportSource?.Report + "|" + JsonSerializer.Serialize(ReportSource?.Parameters);
        if (ReportSource?.Report == null || key == _loadedKey) return;
        _loadedKey = key;
        _loading = true;
        _error = null;
        try
        {
            var baseUrl = ServiceUrl.TrimEnd('/');
            using var http = Client();
            var clientId = await Read(await http.PostAsJsonAsync(baseUrl + "/clients", new { }), "clientId");
            var instanceId = await Read(await http.PostAsJsonAsync($"{baseUrl}/clients/{clientId}/instances",
                new { report = ReportSource.Report, parameterValues = ReportSource.Parameters }), "instanceId");
            var documentId = await Read(await http.PostAsJsonAsync($"{baseUrl}/clients/{clientId}/instances/{instanceId}/documents",
                new { format = "HTML5Interactive", deviceInfo = new { }, useCache = true }), "documentId");
            var documentUrl = $"{baseUrl}/clients/{clientId}/instances/{instanceId}/documents/{documentId}";
            for (var tries = 0; ; tries++)
            {
                using var info = JsonDocument.Parse(await http.GetStringAsync(documentUrl + "/info"));
                var ready = !info.RootElement.TryGetProperty("documentReady", out var r) || r.GetBoolean();
                if (ready || tries > 60) break;
                await Task.Delay(500);
            }
            // Only page 1 is fetched and shown, with no page navigation, unlike the Telerik
            // viewer.
            using var page = JsonDocument.Parse(await http.GetStringAsync(documentUrl + "/pages/1"));
            _pageContent = page.RootElement.TryGetProperty("pageContent", out var c) ? c.GetString() : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or InvalidOperationException)
        {
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
        // The page's ready handler is called as the real viewer does; a page without one shows its report all the same.
        if (_error == null && !string.IsNullOrEmpty(ClientEvents?.Ready))
        {
            try { await JS.InvokeVoidAsync(ClientEvents.Ready); }
            catch (JSException) { }
        }
    }

    /// <summary>
    /// Only a pages area is rendered here, with no toolbar or parameters area such as the Telerik
    /// viewer has.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "id", ViewerId);
        b.AddAttribute(2, "class", "trv-report-viewer");
        b.AddAttribute(3, "style", "display:flex;flex-direction:column;height:100%");
        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "trv-pages-area");
        b.AddAttribute(21, "style", "flex:1 1 0;overflow:auto");
        if (_loading) b.AddContent(22, "\u2026");
        else if (_error != null)
        {
            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "trv-error-message");
            b.AddContent(25, _error);
            b.CloseElement();
        }
        else
        {
            b.OpenElement(26, "div");
            b.AddAttribute(27, "class", "trv-report-page");
            // FitPage and FitPageWidth render at scale 1 here instead of fitting the page to the
            // viewer area as the Telerik viewer does; only Specific uses Scale.
            var scale = ScaleMode == ScaleMode.Specific ? Scale : 1;
            b.AddAttribute(28, "style", "transform-origin:0 0;transform:scale(" + scale.ToString(CultureInfo.InvariantCulture) + ")");
            b.AddMarkupContent(29, _pageContent);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }
}
