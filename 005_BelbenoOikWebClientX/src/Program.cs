using Belbeno.Oik.Web.ClientX;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Services;
using Belbeno.Oik.Web.Shared.Models;
using Blazored.LocalStorage;
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Options;
using Telerik.Blazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// Every call goes to the host the client was served from (the web API serves it).
var baseAddress = new Uri(builder.HostEnvironment.BaseAddress);
builder.Services.AddHttpClient(Constants.HttpClientName_Api, c => c.BaseAddress = baseAddress);
builder.Services.AddHttpClient(Options.DefaultName, c => c.BaseAddress = baseAddress);

// The API's security settings, as the host gives them in the client's appsettings.json.
var security = builder.Configuration.GetSection("Security");
builder.Services.AddSingleton(new SecurityConfig
{
    AllowAnonymous = bool.TryParse(security["AllowAnonymous"], out var allowAnonymous) && allowAnonymous,
    AllowCommands = bool.TryParse(security["AllowCommands"], out var allowCommands) && allowCommands,
    AllowTelecontrol = bool.TryParse(security["AllowTelecontrol"], out var allowTelecontrol) && allowTelecontrol,
    IsClientX = bool.TryParse(security["IsClientX"], out var isClientX) && isClientX,
});

builder.Services.AddBlazoredLocalStorage();
builder.Services.AddAuthorizationCore(options =>
{
    // The pages' policies, from the rights the token's "permissions" claim carries.
    options.AddPolicy("Events", policy => policy.RequireAssertion(c => HasPermission(c.User, UserPermissions.Events)));
    options.AddPolicy("Retro", policy => policy.RequireAssertion(c => HasPermission(c.User, UserPermissions.Retro)));
});
builder.Services.AddScoped<OikAuthenticationStateProvider>();
builder.Services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<OikAuthenticationStateProvider>());

builder.Services.AddTelerikBlazor();
builder.Services.AddSingleton<ITelerikStringLocalizer, TelerikBelbenoLocalizer>();
builder.Services.AddResizeListener();

builder.Services.AddSingleton<AppInfo>();
builder.Services.AddScoped<IEventBus, EventBus>();
builder.Services.AddScoped<IJsInterop, JsInterop>();
builder.Services.AddScoped<ITokenService, TokenService>();
builder.Services.AddScoped<ILoginService, LoginService>();
builder.Services.AddScoped<IOikHttpApi, OikHttpApi>();
builder.Services.AddScoped<IMqttClient, MqttClient>();
builder.Services.AddScoped<IServerService, ServerService>();
builder.Services.AddScoped<ISoundService, SoundService>();
builder.Services.AddScoped<IAppTimers, AppTimers>();
builder.Services.AddScoped<IAlertsBroker, AlertsBroker>();
builder.Services.AddScoped<IClipboardService, ClipboardService>();
builder.Services.AddScoped<IInfrastructure, Infrastructure>();
builder.Services.AddScoped<INavService, NavService>();
builder.Services.AddScoped<ITmService, TmService>();
builder.Services.AddScoped<IPlacardsService, PlacardsService>();

await builder.Build().RunAsync();

static bool HasPermission(System.Security.Claims.ClaimsPrincipal user, UserPermissions permission) =>
    ulong.TryParse(user.FindFirst("permissions")?.Value, out var bits) && ((UserPermissions)bits).HasFlag(permission);
