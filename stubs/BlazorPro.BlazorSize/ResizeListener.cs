// Stand-in for BlazorPro.BlazorSize: ResizeListener reports the browser window size (once on request, and on
// every resize to the OnResized subscribers) through a small script module shipped with this library.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorPro.BlazorSize;

public class BrowserWindowSize
{
    public int Width { get; set; }
    public int Height { get; set; }
}

public class ResizeListener : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private IJSObjectReference _module;
    private DotNetObjectReference<ResizeListener> _self;
    private EventHandler<BrowserWindowSize> _onResized;

    public ResizeListener(IJSRuntime js) => _js = js;

    private async ValueTask<IJSObjectReference> Module() =>
        _module ??= await _js.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorPro.BlazorSize/blazorsize.js");

    public event EventHandler<BrowserWindowSize> OnResized
    {
        add
        {
            if (_onResized == null) _ = Start();
            _onResized += value;
        }
        remove
        {
            _onResized -= value;
            if (_onResized == null) _ = Cancel();
        }
    }

    private async Task Start()
    {
        _self ??= DotNetObjectReference.Create(this);
        await (await Module()).InvokeVoidAsync("listen", _self, 100);
    }

    private async Task Cancel()
    {
        if (_module != null) await _module.InvokeVoidAsync("cancel");
    }

    public async ValueTask<BrowserWindowSize> GetBrowserWindowSize() =>
        await (await Module()).InvokeAsync<BrowserWindowSize>("getSize");

    [JSInvokable]
    public void RaiseOnResized(BrowserWindowSize size) => _onResized?.Invoke(this, size);

    public async ValueTask DisposeAsync()
    {
        _onResized = null;
        if (_module != null) { await Cancel(); await _module.DisposeAsync(); }
        _self?.Dispose();
    }
}

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the listener with no options, whereas the library's AddResizeListener also takes a
    /// ResizeOptions setup such as the report rate, which Start fixes at 100 here.
    /// </summary>
    public static IServiceCollection AddResizeListener(this IServiceCollection services) =>
        services.AddScoped<ResizeListener>();
}
