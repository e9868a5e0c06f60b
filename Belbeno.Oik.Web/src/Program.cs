using System.Threading.Tasks;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web;
using Belbeno.Oik.Web.Infrastructure.Extensions;
using Belbeno.Oik.Web.Infrastructure.Hubs;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Web.Infrastructure.Util;
using Belbeno.Oik.Web.Shared.Models;
using AutoMapper;
using FluentValidation;
using FluentValidation.AspNetCore;
using MediatR;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Telerik.Reporting.Services;

var builder = WebApplication.CreateBuilder(args);
// The web client's files, from the build's static-asset manifest (as published files when there is none).
builder.WebHost.UseStaticWebAssets();

builder.Services.AddControllers(o =>
    {
        o.Conventions.Add(new ClientPostConvention());
        o.ValueProviderFactories.Add(new JsonBodyQueryValueProviderFactory());
    })
    .AddNewtonsoftJson(o => o.SerializerSettings.ContractResolver = new SharedContractResolver());
builder.Services.AddFluentValidationAutoValidation();
builder.Services.AddValidatorsFromAssemblyContaining<SharedWeb>();
builder.Services.AddMediatR(typeof(SharedWeb));
builder.Services.AddAutoMapper(cfg => { }, typeof(SharedWeb));
builder.Services.AddResponseCompression(CompressionUtil.ConfigureCompressionOptions());
builder.Services.AddSignalR();

var securityConfig = builder.Configuration.GetSection("Security").Get<SecurityConfig>() ?? new SecurityConfig();
builder.Services.AddSingleton(securityConfig);
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<UserSessions>();
builder.Services.AddScoped<UserService>();
builder.Services.AddScoped<IUserService>(sp => sp.GetRequiredService<UserService>());
// The session's infrastructure is handed to the resolver, not registered: the container would
// dispose it (and the session's TM connection) at the end of the request.
builder.Services.AddScoped<IReportSourceResolver>(sp =>
    new TelerikReportSourceResolver(sp.GetRequiredService<IUserService>().GetCurrentUserInfrastructure(false)));

var tokenIssuer = new TokenIssuer();
builder.Services.AddSingleton(tokenIssuer);
// A request with a token is its session's; without one, the shared anonymous session's when
// anonymous access is allowed.
builder.Services.AddAuthentication("Oik")
    .AddPolicyScheme("Oik", "Oik", o => o.ForwardDefaultSelector = context =>
        context.Request.Headers.Authorization.Count > 0 || context.Request.Query.ContainsKey("access_token")
            ? JwtBearerDefaults.AuthenticationScheme
            : AnonymousAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, AnonymousAuthenticationHandler>(AnonymousAuthenticationHandler.SchemeName, null)
    .AddJwtBearer(o =>
    {
        o.MapInboundClaims = false;
        o.TokenValidationParameters = tokenIssuer.ValidationParameters;
        // The hub's client sends its token in the query string.
        o.Events = new JwtBearerEvents
        {
            OnMessageReceived = context =>
            {
                if (context.HttpContext.Request.Path.StartsWithSegments(HubDefs.MqttHubRoute))
                    context.Token = context.Request.Query["access_token"];
                return Task.CompletedTask;
            }
        };
    });
builder.Services.AddAuthorization(o =>
{
    // One policy per permission (the controllers name "Tm", "Telecontrol", "Ack"...), from the
    // bits of the token's permissions claim.
    foreach (var name in Enum.GetNames<UserPermissions>())
    {
        var permission = Enum.Parse<UserPermissions>(name);
        o.AddPolicy(name, p => p.RequireAssertion(c =>
            ulong.TryParse(c.User.FindFirst(TokenIssuer.PermissionsClaim)?.Value, out var bits) &&
            ((UserPermissions)bits).HasFlag(permission)));
    }
});

Tms.InitNativeLibrary(false, true);
// The handlers read snake_case columns (doc_type, user_id, plan_step...) into their properties.
Dapper.DefaultTypeMap.MatchNamesWithUnderscores = true;
// The reports' SQL data sources name their provider "Npgsql".
System.Data.Common.DbProviderFactories.RegisterFactory("Npgsql", Npgsql.NpgsqlFactory.Instance);

var app = builder.Build();

app.Services.GetRequiredService<IMapper>().ValidateConfiguration();

app.UseExceptionHandler(ExceptionUtil.ContextMiddleware());
app.UseResponseCompression();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapHub<MqttHub>(HubDefs.MqttHubRoute);
app.MapFallbackToFile("index.html");

app.Run();

/// <summary>The host, for the tests' WebApplicationFactory.</summary>
public partial class Program
{
}
