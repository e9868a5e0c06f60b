using Belbeno.Oik.Web.ClientX;
using Belbeno.Oik.Web.Shared.Models;
using BlazorPro.BlazorSize;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web client (005) in bUnit: its services registered as its Program.cs registers them, served from the
/// web API (016) host at the base address (its HTTP clients and its hub go there, as in the browser), with the
/// browser's local storage, window size and the rest of its scripts played by bUnit.
/// </summary>
public sealed class WebClientContext : BunitContext
{
    private readonly Dictionary<string, string> _localStorage = new();

    public WebClientContext(Uri baseAddress, string token = null)
    {
        if (token != null) _localStorage["belbeno-oik-web-token"] = token;
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.AddInvocationHandler(new StorageRead(_localStorage));
        JSInterop.AddInvocationHandler(new StorageWrite(_localStorage));
        JSInterop.SetupModule("./_content/BlazorPro.BlazorSize/blazorsize.js")
            .Setup<BrowserWindowSize>("getSize").SetResult(new BrowserWindowSize { Width = 1280, Height = 900 });
        // The grids' script measures their rows.
        JSInterop.Setup<decimal>("GetGridRowAvgHeight", _ => true).SetResult(24m);
        Services.AddSingleton<NavigationManager>(new HostNavigationManager(baseAddress));
        // bUnit's placeholders give way to the client's own authorization.
        Services.RemoveAll<Microsoft.AspNetCore.Authorization.IAuthorizationService>();
        Services.RemoveAll<Microsoft.AspNetCore.Authorization.IAuthorizationPolicyProvider>();
        Services.RemoveAll<AuthenticationStateProvider>();

        // Program.cs's services, with the settings of the client's wwwroot/appsettings.json.
        Services.AddClientServices(baseAddress, new SecurityConfig { AllowCommands = true, AllowTelecontrol = true });
    }

    /// <summary>The token the client keeps in the browser's local storage (null when signed out).</summary>
    public string Token => _localStorage.GetValueOrDefault("belbeno-oik-web-token");

    /// <summary>The whole client (App: the sign-in form or the router) at the address.</summary>
    public IRenderedComponent<App> Open(string uri)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(uri);
        return Render<App>();
    }

    /// <summary>Follows a link of the page, as the browser's click on it does.</summary>
    public Task Follow(AngleSharp.Dom.IElement link) =>
        Renderer.Dispatcher.InvokeAsync(() => Services.GetRequiredService<NavigationManager>().NavigateTo(link.GetAttribute("href")!));

    /// <summary>The address bar: the page's address under the host the client was served from.</summary>
    private sealed class HostNavigationManager : NavigationManager
    {
        public HostNavigationManager(Uri baseAddress) => Initialize(baseAddress.ToString(), baseAddress.ToString());

        protected override void NavigateToCore(string uri, NavigationOptions options)
        {
            Uri = ToAbsoluteUri(uri).ToString();
            NotifyLocationChanged(false);
        }
    }

    private sealed class StorageRead(Dictionary<string, string> store)
        : JSRuntimeInvocationHandlerBase<string>(new InvocationMatcher(i => i.Identifier == "localStorage.getItem"), false)
    {
        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation) =>
            Task.FromResult(store.GetValueOrDefault((string)invocation.Arguments[0]));
    }

    private sealed class StorageWrite(Dictionary<string, string> store)
        : JSRuntimeInvocationHandlerBase<Microsoft.JSInterop.Infrastructure.IJSVoidResult>(new InvocationMatcher(i => i.Identifier is "localStorage.setItem" or "localStorage.removeItem"), false)
    {
        protected override Task<Microsoft.JSInterop.Infrastructure.IJSVoidResult> HandleAsync(JSRuntimeInvocation invocation)
        {
            if (invocation.Identifier == "localStorage.setItem") store[(string)invocation.Arguments[0]] = (string)invocation.Arguments[1];
            else store.Remove((string)invocation.Arguments[0]);
            return Task.FromResult<Microsoft.JSInterop.Infrastructure.IJSVoidResult>(null);
        }
    }
}

/// <summary>
/// The web API (016) as its Program wires it (see <see cref="WebApiHost"/>), listening on a free loopback port:
/// the client's hub connection opens its own HTTP connection, which an in-memory server cannot take.
/// </summary>
public sealed class WebClientHost : IDisposable
{
    private readonly WebApiHost _api = new();
    private readonly Lazy<Uri> _address;

    public WebClientHost()
    {
        _address = new Lazy<Uri>(() =>
        {
            _api.UseKestrel(o => o.Listen(System.Net.IPAddress.Loopback, 0));
            _api.StartServer();
            var addresses = _api.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>().Features
                .Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!.Addresses;
            return new Uri(addresses.First() + "/");
        });
    }

    /// <summary>The host, listening.</summary>
    public WebApiHost Api => Address != null ? _api : null;

    /// <summary>Started on first use, once the TM server stand-in of the collection runs.</summary>
    public Uri Address => _address.Value;

    /// <summary>A client served from the host, signed in as the user (its token in local storage) or signed out.</summary>
    public async Task<WebClientContext> Client(string user = null, string password = null)
    {
        var address = Address;
        if (user == null) return new WebClientContext(address);
        var response = await Api.Login(user, password);
        var token = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync())["token"]!.ToString();
        return new WebClientContext(address, token);
    }

    public void Dispose() => _api.Dispose();
}
