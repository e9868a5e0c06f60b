/*
 * Sets up process-wide encoding and native library state, then builds and runs an ASP.NET Core
 * host. The host serves interactive server-rendered Razor components, Razor pages and controllers,
 * with ru-RU as the default culture and Telerik components. The one-time setup calls run before
 * the builder is created, so they are in place before any service is constructed.
 */
using System.Globalization;
using System.Text;
using BlazorPro.BlazorSize;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Webadmin;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Localization;
using Telerik.Blazor.Services;

// TmPresentationUtil decodes Windows-1251 texts of the server
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
Tms.InitNativeLibrary(false, true);
DirectoriesUtil.Initialize();

var builder = WebApplication.CreateBuilder(args);
// the stand-ins' and the framework's files from the build output, in every environment
builder.WebHost.UseStaticWebAssets();
var services = builder.Services;

services.AddRazorComponents().AddInteractiveServerComponents();
services.AddRazorPages(options => options.RootDirectory = "/src/Pages");
services.AddControllers();
services.AddHttpContextAccessor();
services.AddLocalization(options => options.ResourcesPath = "Resources");
// The same array serves as both content and UI cultures; a request for any other culture falls
// back to the ru-RU default.
var cultures = new[] { new CultureInfo("ru-RU"), new CultureInfo("en-US") };
services.Configure<RequestLocalizationOptions>(options =>
{
    options.DefaultRequestCulture = new RequestCulture("ru-RU");
    options.SupportedCultures = cultures;
    options.SupportedUICultures = cultures;
});

services.AddTelerikBlazor();
services.AddSingleton<ITelerikStringLocalizer, TelerikBelbenoLocalizer>();
services.AddResizeListener();

// one of each per user circuit
services.AddScoped<IEventBus, EventBus>();
services.AddScoped<IPopupService, PopupService>();
services.AddScoped<IOikConnection, OikConnection>();
services.AddScoped<IUserContext, UserContext>();
services.AddScoped<ITmService, TmService>();
services.AddScoped<IJsInterop, JsInterop>();
services.AddScoped<IDbService, DbService>();
services.AddScoped<ClipboardService>();
// Transient registrations give a new instance on every resolution, unlike the scoped ones around
// them.
services.AddTransient<ITmsConnection, TmsConnection>();
services.AddTransient<IDeltaConnection, DeltaConnection>();
services.AddScoped<OikAuthenticationService>();
// Resolving through OikAuthenticationService makes both registrations share one instance per
// scope, so authentication state set on the service is what the provider reports.
services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<OikAuthenticationService>());
services.AddAuthorizationCore();
services.AddCascadingAuthenticationState();

var app = builder.Build();

// In Development, exceptions are not redirected to /Error.
if (!app.Environment.IsDevelopment())
    app.UseExceptionHandler("/Error");

// Localization runs before the endpoints, so each request's culture is set before they handle it.
app.UseRequestLocalization();
app.UseStaticFiles();
app.UseAntiforgery();

app.MapControllers();
app.MapRazorPages();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
