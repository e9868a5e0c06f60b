namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that tells Property Grid to generate a PropertyGridPropertyPassword instead
/// of a regular string PropertyGridPropertyString.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PasswordAttribute : Attribute
{
}
