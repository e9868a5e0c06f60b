/*
 * Registers everything the client's pages and services resolve: two HTTP clients for one base
 * address, the security settings, local storage, the authorization policies, the authentication
 * state provider, the Telerik components with their localizer, and the client's own services. The
 * policies read a numeric "permissions" claim through HasPermission, so a page opens only when
 * every bit of its required right is set in that claim.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Services;
using Belbeno.Oik.Web.Shared.Models;
using Blazored.LocalStorage;
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Telerik.Blazor.Services;

namespace Belbeno.Oik.Web.ClientX;

/// <summary>The services the client's pages inject, as its start (Program.cs) registers them.</summary>
public static class ClientServices
{
    /// <summary>Every call goes to the host the client was served from (the web API serves it).</summary>
    public static IServiceCollection AddClientServices(this IServiceCollection services, Uri baseAddress, SecurityConfig security)
    {
        // The named API client and the unnamed default client share the base address, so a factory
        // call with or without the name reaches the same host.
        services.AddHttpClient(Constants.HttpClientName_Api, c => c.BaseAddress = baseAddress);
        services.AddHttpClient(Options.DefaultName, c => c.BaseAddress = baseAddress);
        services.AddSingleton(security);

        services.AddBlazoredLocalStorage();
        services.AddAuthorizationCore(options =>
        {
            // The pages' policies, from the rights the token's "permissions" claim carries.
            options.AddPolicy("Events", policy => policy.RequireAssertion(c => HasPermission(c.User, UserPermissions.Events)));
            options.AddPolicy("Retro", policy => policy.RequireAssertion(c => HasPermission(c.User, UserPermissions.Retro)));
        });
        services.AddScoped<OikAuthenticationStateProvider>();
        // Forwards the framework's provider type to the scoped OikAuthenticationStateProvider
        // instance, so the code that updates the login state and the components that read it share
        // one object per scope instead of two.
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<OikAuthenticationStateProvider>());

        services.AddTelerikBlazor();
        // Registered after AddTelerikBlazor, so it is the last registration and the one a single
        // resolve returns.
        services.AddSingleton<ITelerikStringLocalizer, TelerikBelbenoLocalizer>();
        services.AddResizeListener();

        services.AddSingleton<AppInfo>();
        services.AddScoped<IEventBus, EventBus>();
        services.AddScoped<IJsInterop, JsInterop>();
        services.AddScoped<ITokenService, TokenService>();
        services.AddScoped<ILoginService, LoginService>();
        services.AddScoped<IOikHttpApi, OikHttpApi>();
        services.AddScoped<IMqttClient, MqttClient>();
        services.AddScoped<IServerService, ServerService>();
        services.AddScoped<ISoundService, SoundService>();
        services.AddScoped<IAppTimers, AppTimers>();
        services.AddScoped<IAlertsBroker, AlertsBroker>();
        services.AddScoped<IClipboardService, ClipboardService>();
        services.AddScoped<IInfrastructure, Infrastructure>();
        services.AddScoped<INavService, NavService>();
        services.AddScoped<ITmService, TmService>();
        services.AddScoped<IPlacardsService, PlacardsService>();
        return services;
    }

    /// <summary>
    /// A missing or non-numeric claim fails TryParse and denies access. Otherwise every bit of the
    /// permission must be present, so a claim of 6 grants a flag of 2 or 4 but not 1.
    /// </summary>
    private static bool HasPermission(System.Security.Claims.ClaimsPrincipal user, UserPermissions permission) =>
        ulong.TryParse(user.FindFirst("permissions")?.Value, out var bits) && ((UserPermissions)bits).HasFlag(permission);
}
