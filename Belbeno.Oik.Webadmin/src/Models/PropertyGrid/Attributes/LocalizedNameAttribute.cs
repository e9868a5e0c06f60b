using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that tells Property Grid to display the current value with a localized name.
/// </summary>
[AttributeUsage(AttributeTargets.Property| AttributeTargets.Field)]
public class LocalizedNameAttribute : Attribute
{
    /// <summary>
    /// Property name key assigned to value.
    /// </summary>
    /// <remarks>It is being used to retrieve a localized version of this value</remarks>
    public string ResourceKey { get; init; } = string.Empty;

    /// <summary>
    /// There is no fallback here. An empty or unknown key makes GetString return null despite the
    /// non-null type.
    /// </summary>
    public string Name => L.ResourceManager.GetString(ResourceKey, L.Culture)!;
}
