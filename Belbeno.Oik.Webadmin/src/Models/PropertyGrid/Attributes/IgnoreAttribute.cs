namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that tells Property Grid to ignore this property
/// and not generate a new property out of it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class IgnoreAttribute : Attribute
{
}
