// Stand-in for Telerik UI for Blazor: the string localizer contract and the AddTelerikBlazor registration.
using Microsoft.Extensions.DependencyInjection.Extensions;
using Telerik.Blazor.Services;

namespace Telerik.Blazor.Services
{
    public interface ITelerikStringLocalizer
    {
        string this[string name] { get; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class TelerikServiceCollectionExtensions
    {
        /// <summary>Registers what the components take from the container (none needed beyond an app's localizer).</summary>
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;
    }
}
