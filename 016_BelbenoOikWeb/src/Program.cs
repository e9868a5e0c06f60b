using System.Threading.Tasks;
using Belbeno.Oik.Tm.Helpers;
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
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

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

var tokenIssuer = new TokenIssuer();
builder.Services.AddSingleton(tokenIssuer);
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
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
    foreach (var permission in Enum.GetValues<UserPermissions>())
    {
        o.AddPolicy(permission.ToString(), p => p.RequireAssertion(c =>
            ulong.TryParse(c.User.FindFirst(TokenIssuer.PermissionsClaim)?.Value, out var bits) &&
            ((UserPermissions)bits).HasFlag(permission)));
    }
});

Tms.InitNativeLibrary(false, true);
// The handlers read snake_case columns (doc_type, user_id, plan_step...) into their properties.
Dapper.DefaultTypeMap.MatchNamesWithUnderscores = true;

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
