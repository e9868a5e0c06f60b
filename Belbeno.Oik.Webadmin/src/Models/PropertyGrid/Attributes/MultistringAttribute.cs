namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that tells Property Grid to generate a PropertyGridPropertyMultiline
/// that will open a modal to edit this field.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class MultistringAttribute : Attribute
{
}
