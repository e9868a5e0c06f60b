using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that tells Property Grid to display the current group with a localized name.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class LocalizedGroupAttribute : Attribute
{
    /// <summary>
    /// Property name key assigned to group.
    /// </summary>
    /// <remarks>It is being used to retrieve a localized version of this group</remarks>
    public string ResourceKey { get; init; } = string.Empty;

    /// <summary>
    /// An empty key falls back to "Group__Common". An unknown key makes GetString return null,
    /// which the null-forgiving operator hides.
    /// </summary>
    public string Name => L.ResourceManager.GetString(
        string.IsNullOrEmpty(ResourceKey) ? "Group__Common" : ResourceKey, 
        L.Culture)!;
}
