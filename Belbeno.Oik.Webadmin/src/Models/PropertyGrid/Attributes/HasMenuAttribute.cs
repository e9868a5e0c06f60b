namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// Tag for a property grid property that signifies it has a context menu with custom options.
/// When set to <c>true</c>, property grid property will be provided with additional space for
/// menu waffle button and an expected callback. 
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class HasMenuAttribute : Attribute
{
}
