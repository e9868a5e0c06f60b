/*
 * Starts the WebAssembly client. It mounts App into the #app element and HeadOutlet after head,
 * registers the client services with the host's base address and security flags, then builds the
 * host and runs it.
 */
using Belbeno.Oik.Web.ClientX;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// The API's security settings, as the host gives them in the client's appsettings.json.
var security = builder.Configuration.GetSection("Security");
// Each flag is true only when its setting parses as true. A missing or unreadable value gives
// false.
builder.Services.AddClientServices(new Uri(builder.HostEnvironment.BaseAddress), new SecurityConfig
{
    AllowAnonymous = bool.TryParse(security["AllowAnonymous"], out var allowAnonymous) && allowAnonymous,
    AllowCommands = bool.TryParse(security["AllowCommands"], out var allowCommands) && allowCommands,
    AllowTelecontrol = bool.TryParse(security["AllowTelecontrol"], out var allowTelecontrol) && allowTelecontrol,
    IsClientX = bool.TryParse(security["IsClientX"], out var isClientX) && isClientX,
});

await builder.Build().RunAsync();
